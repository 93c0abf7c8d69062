using System.Runtime.Serialization;

namespace Nornenia.Unify.Common
{
    /// <summary>
    /// Operator of a client search attribute (SearchAttribute.Operator): greater than its value, or
    /// the field is missing. Used by 014's SearchManager and UnifyWcf.42.
    /// </summary>
    [DataContract]
    public enum SearchAttributeOperator
    {
        [EnumMember] NotSet = 0,
        [EnumMember] GreaterThan = 1,
        [EnumMember] Missing = 2,
    }
}
