using System;
using System.Runtime.Serialization;

namespace Nornenia.API
{
    /// <summary>
    /// [Serializable] name and value pair (a field name with its value, e.g. a primary key or a
    /// description value of a document). A null Value counts as empty.
    /// Lives below Nornenia.API because the archive types (document descriptions) carry lists of it;
    /// NameValueEx in Nornenia.API derives from it.
    /// </summary>
    [Serializable]
    [DataContract]
    [KnownType(typeof(DBNull))]
    public partial class NameValue
    {
        /// <summary>
        /// Parameterless constructor for serializers.
        /// </summary>
        public NameValue() { }

        public NameValue(string name, object value)
        {
            this.Name = name;
            this.Value = value;
        }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public object Value { get; set; }

        /// <summary>
        /// Same as Value; some callers fill the pair through this name.
        /// </summary>
        public object Data
        {
            get { return Value; }
            set { Value = value; }
        }

        /// <summary>
        /// True when Value is set.
        /// </summary>
        public bool HasValue
        {
            get { return Value != null; }
        }

        /// <summary>
        /// True when Value is null.
        /// </summary>
        public bool IsEmpty
        {
            get { return Value == null; }
        }

        public override string ToString()
        {
            return String.Format("Name: {0}, Wert: {1}", Name, Value);
        }

        /// <summary>
        /// Equal when the names are equal and both values are null or equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            NameValue compareTo = obj as NameValue;
            if ((object)compareTo == null)
                return false;
            if (!string.Equals(Name, compareTo.Name))
                return false;
            if (IsEmpty)
                return compareTo.IsEmpty;
            if (compareTo.IsEmpty)
                return false;
            return object.Equals(Value, compareTo.Value);
        }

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
