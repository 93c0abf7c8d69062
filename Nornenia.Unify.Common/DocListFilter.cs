using System.Runtime.Serialization;

namespace Nornenia.Unify.Common
{
    /// <summary>A filter of a list page: property (common name), operator, value, optionally negated.</summary>
    [DataContract]
    public partial class DocListFilter
    {
        [DataMember] public string PropertyName { get; set; }
        [DataMember] public DocListFilterOperator Operator { get; set; }
        [DataMember] public object Value { get; set; }
        [DataMember] public bool Not { get; set; }
    }
}
