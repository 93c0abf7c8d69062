/*
 * Wraps an int user id in a serializable value type, with two fixed ids and parsing from text.
 * Equality works on the id alone, so ids can be compared with each other and with plain ints in
 * either order.
 */
using System;
using System.Runtime.Serialization;

namespace Nornenia.API {

    [Serializable]
    [DataContract]
    public partial struct NorneniaUserId {

        public NorneniaUserId(int id) {
            this.id = id;
        }

        /// <summary>
        /// Serialization goes through this property's getter and setter, because the private field
        /// itself carries no DataMember.
        /// </summary>
        [DataMember]
        public int Value {
            set { id = value; }
            get { return id; }
        }

        /// <summary>
        /// default(NorneniaUserId) also holds 0, so an unset id equals AnyOne.
        /// </summary>
        public static NorneniaUserId AnyOne {
            get { return new NorneniaUserId(0); }
        }

        public static NorneniaUserId RootUser {
            get { return new NorneniaUserId(1); }
        }

        public static NorneniaUserId FromId(int id) {
            return new NorneniaUserId(id);
        }

        /// <summary>
        /// Int32.Parse throws on null, non-numeric or overflowing text; "42" gives id 42.
        /// </summary>
        public static NorneniaUserId Parse(string id) {
            return FromId(Int32.Parse(id));
        }

        public override string ToString() {
            return id.ToString();
        }

        public static bool operator ==(NorneniaUserId lhs, NorneniaUserId rhs) {
            return lhs.id == rhs.id;
        }
        public static bool operator !=(NorneniaUserId lhs, NorneniaUserId rhs) {
            return lhs.id != rhs.id;
        }

        /// <summary>
        /// With these mixed operators, RootUser == 1 is true.
        /// </summary>
        public static bool operator ==(NorneniaUserId lhs, int rhs) {
            return lhs.id == rhs;
        }
        public static bool operator !=(NorneniaUserId lhs, int rhs) {
            return lhs.id != rhs;
        }

        public static bool operator ==(int lhs, NorneniaUserId rhs) {
            return lhs == rhs.id;
        }
        public static bool operator !=(int lhs, NorneniaUserId rhs) {
            return lhs != rhs.id;
        }

        public override bool Equals(Object obj) {
            // ValueType.Equals matches only another NorneniaUserId with the same id, so a boxed int
            // gives false even where == with that int is true.
            return base.Equals(obj);
        }

        /// <summary>
        /// The hash is the int's own hash, so two values with the same id hash alike, as Equals
        /// needs.
        /// </summary>
        public override int GetHashCode() {
            return id.GetHashCode();
        }


        private int id;
    }

}
