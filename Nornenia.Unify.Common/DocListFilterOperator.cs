using System.Runtime.Serialization;

namespace Nornenia.Unify.Common
{
    /// <summary>
    /// Operator of a document-list filter (DocListFilter.Operator), mapped by UnifyWcf.BuildSearchParams to search operators.
    /// </summary>
    [DataContract]
    public enum DocListFilterOperator
    {
        [EnumMember] Equals = 0,
        [EnumMember] NotEquals = 1,
        [EnumMember] Contains = 2,
        [EnumMember] StartsWith = 3,
        [EnumMember] EndsWith = 4,
        [EnumMember] Like = 5,
        [EnumMember] GreaterThan = 6,
        [EnumMember] LessThan = 7,
        [EnumMember] DateIs = 8,
        [EnumMember] IncludedInMultiple = 9,
        [EnumMember] IsContainedInMultiple = 10,
    }
}
