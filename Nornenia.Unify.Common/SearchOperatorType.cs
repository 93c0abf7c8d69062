using System.Runtime.Serialization;

namespace Nornenia.Unify.Common
{
    /// <summary>
    /// Comparison of a search parameter (SearchParameter.SearchOp): an exact match, or a range whose
    /// low and high values are both given. Used by the Unify service's SearchManager.
    /// </summary>
    [DataContract]
    public enum SearchOperatorType
    {
        [EnumMember] NotSet = 0,
        [EnumMember] Equal = 1,
        [EnumMember] RangeSearch_LowValuePresent_HighValuePresent = 2,
        /// <summary>Opens a bracket of alternatives (SearchParameter.CreateGroup).</summary>
        [EnumMember] SearchOpStart = 3,
        /// <summary>Closes a bracket opened by SearchOpStart.</summary>
        [EnumMember] SearchOpEnd = 4,
    }
}
