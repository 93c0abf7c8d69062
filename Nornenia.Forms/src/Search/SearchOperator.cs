using System;
using System.Runtime.Serialization;

namespace Nornenia.Forms.Search
{
    /// <summary>
    /// One entry of a search field's operator list: the operator name and its caption.
    /// </summary>
    [Serializable]
    [DataContract]
    public class SearchOperator
    {
        public SearchOperator()
        {
        }

        public SearchOperator(string name, string caption)
        {
            Name = name;
            Caption = caption;
        }

        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public string Caption { get; set; }
    }
}
