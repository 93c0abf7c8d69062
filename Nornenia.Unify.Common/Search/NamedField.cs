using System.Runtime.Serialization;

namespace Nornenia.Unify.Common.Search
{
    /// <summary>A field by its common name, data type and node kind (e.g. the fields to aggregate).</summary>
    [DataContract]
    public partial class NamedField
    {
        [DataMember] public string Name { get; set; }
        [DataMember] public TypeEnum FieldType { get; set; }
        [DataMember] public SearchNodeType NodeType { get; set; }
    }
}
