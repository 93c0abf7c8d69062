using System.Runtime.Serialization;

namespace Nornenia.Unify.Common
{
    /// <summary>
    /// Operator of a client search attribute (SearchAttribute.Operator): greater than its value, or
    /// the field is missing. Used by SearchManager and the UnifyWcf feed.
    /// </summary>
    [DataContract]
    public enum SearchAttributeOperator
    {
        [EnumMember] NotSet = 0,
        [EnumMember] GreaterThan = 1,
        [EnumMember] Missing = 2,
    }
}
