using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Nornenia.Unify.Common.Search
{
    /// <summary>The values of one field over a search's hits (terms aggregation).</summary>
    [DataContract]
    public partial class ResultBuckets
    {
        [DataMember] public string Name { get; set; }
        [DataMember] public TypeEnum FieldType { get; set; }
        [DataMember] public SearchNodeType NodeType { get; set; }
        [DataMember] public List<Bucket> Buckets { get; set; } = new List<Bucket>();
    }
}
