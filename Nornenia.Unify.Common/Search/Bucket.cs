using System.Runtime.Serialization;

namespace Nornenia.Unify.Common.Search
{
    /// <summary>One value of a field and how many items have it.</summary>
    [DataContract]
    public partial class Bucket
    {
        [DataMember] public object Value { get; set; }
        [DataMember] public int Count { get; set; }
    }
}
