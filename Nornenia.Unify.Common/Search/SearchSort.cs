using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Nornenia.Unify.Common.Search
{
    /// <summary>One sort key of a search: which property or field (node type and common name), its type and direction.</summary>
    [Serializable]
    [DataContract]
    public partial class SearchSort
    {
        [DataMember] public SearchNodeType NodeType { get; set; }
        [DataMember] public string CommonName { get; set; }
        [DataMember] public TypeEnum FieldType { get; set; }
        [DataMember] public ListSortDirection Direction { get; set; }

        public override string ToString()
        {
            return string.Format("{0}:{1} ({2}) {3}", NodeType, CommonName, FieldType, Direction);
        }
    }
}
