using System.Runtime.Serialization;

namespace Nornenia.Unify.Common.Search
{
    /// <summary>
    /// How a search parameter takes part in the query: must match, should match, must not match, or
    /// filter without scoring. The upper-case names are the same values.
    /// </summary>
    [DataContract]
    public enum SearchOccurance
    {
        [EnumMember] Must = 0,
        [EnumMember] Should = 1,
        [EnumMember] MustNot = 2,
        [EnumMember] Filter = 3,
        MUST = 0,
        SHOULD = 1,
    }
}
