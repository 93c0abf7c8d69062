using System;
using System.Runtime.Serialization;

namespace Nornenia.Unify.CommonItemURI
{
    /// <summary>
    /// Name and value pair of the Unify service contracts (e.g. workflow start properties).
    /// </summary>
    [Serializable]
    [DataContract]
    public partial class NameValue
    {
        public NameValue() { }

        public NameValue(string name, object value)
        {
            Name = name;
            Value = value;
        }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public object Value { get; set; }

        public override string ToString()
        {
            return String.Format("Name: {0}, Value: {1}", Name, Value);
        }
    }
}
