using System;
using System.Runtime.Serialization;

namespace Nornenia.Archive.Web
{
    /// <summary>
    /// A named argument of a predefined SQL statement sent over the web service: the statement's
    /// "{Name}" marker is replaced by a parameter holding Value.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/Nornenia.Archive.Web")]
    [KnownType(typeof(DBNull))]
    public partial class NameValue
    {
        public NameValue()
        {
        }

        public NameValue(string name, object value)
        {
            Name = name;
            Value = value;
        }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public object Value { get; set; }
    }
}
