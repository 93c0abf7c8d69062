using System;
using System.Runtime.Serialization;

namespace Nornenia.Unify.Common
{
    /// <summary>A user as the Unify services hand it around. Two users are equal when their ids are (dictionary keys of share permissions).</summary>
    [Serializable]
    [DataContract]
    public partial class UnifyUser : IEquatable<UnifyUser>
    {
        public UnifyUser() { }

        public UnifyUser(int id, string name, string displayName)
        {
            ID = id;
            Name = name;
            DisplayName = displayName;
        }

        [DataMember] public int ID { get; set; }
        [DataMember] public string Name { get; set; }
        [DataMember] public string DisplayName { get; set; }
        [DataMember] public bool Deleted { get; set; }
        [DataMember] public Guid Guid { get; set; }
        [DataMember] public int TenantId { get; set; }

        public bool Equals(UnifyUser other) => !ReferenceEquals(other, null) && other.ID == ID;
        public override bool Equals(object obj) => Equals(obj as UnifyUser);
        public override int GetHashCode() => ID;
        public override string ToString() => string.Format("UnifyUser {0} {1} ({2})", ID, Name, DisplayName);
    }
}
