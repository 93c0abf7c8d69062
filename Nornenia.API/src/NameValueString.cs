using System;
using System.Runtime.Serialization;

namespace Nornenia.API
{
    /// <summary>
    /// [Serializable] name and value representation. If the value is null, the term "IsEmpty" will be true.
    /// </summary>    
    [Serializable]
    [DataContract]
    [KnownType(typeof(DBNull))]
    public class NameValueString
    {
        /// <summary>
        /// Parameterless constructor for serializers.
        /// </summary>
        public NameValueString() { }

        public NameValueString(string name, string value)
        {
            this.Name = name;
            this.Value = value;
        }

        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public string Value { get; set; }

        public override string ToString()
        {
            return String.Format("Name: {0}, Wert: {1}", Name, Value);
        }

        /// <summary>
        /// Returns true, wenn die Informationsbasis gefüllt gewesen ist.
        /// </summary>
        public bool HasValue
        {
            get
            {
                return Value != null;
            }
        }

        /// <summary>
        /// Returns true, wenn die Informationsbasis leer gewesen ist.
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                return Value == null;
            }
        }

        /// <summary>
        /// A NameValueString or NameValue argument with the same name and value compares equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            NameValueString other = obj as NameValueString;
            if ((object)other != null)
                return string.Equals(Name, other.Name)
                    && (IsEmpty ? other.IsEmpty : !other.IsEmpty && object.Equals(Value, other.Value));

            NameValue compareTo = obj as NameValue;

            if ((object)compareTo == null)
                return false;

            if (!string.Equals(Name, compareTo.Name))
                return false;

            // Two null values count as equal; a null and a non-null value never do.
            if (IsEmpty)
                return compareTo.IsEmpty;

            if (compareTo.IsEmpty)
                return false;

            return object.Equals(Value, compareTo.Value);
        }

        /// <summary>
        /// Null or empty names and null values add nothing, so such parts all hash as zero.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = 0;
            if (!string.IsNullOrEmpty(Name))
                hash ^= Name.GetHashCode();
            if (HasValue)
                hash ^= Value.GetHashCode();
            return hash;
        }
    }
}
