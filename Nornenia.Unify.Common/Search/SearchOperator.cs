/*
 * Lists the comparisons a SearchParam applies to its values. Each member is an EnumMember, so its
 * name is part of the data contract that clients send and receive.
 */
using System.Runtime.Serialization;

namespace Nornenia.Unify.Common.Search
{
    /// <summary>
    /// Comparison of a search parameter with its values (Equal, Like, ranges, geo, brackets ...).
    /// Equal is 0 (the default).
    /// </summary>
    [DataContract]
    public enum SearchOperator
    {
        [EnumMember] Equal = 0,
        [EnumMember] BeginsWith = 1,
        /// <summary>
        /// SearchParam.GetValuePair reads this operator's bounds and throws ArgumentException
        /// unless exactly two values are given.
        /// </summary>
        [EnumMember] Between = 2,
        [EnumMember] BracketClose = 3,
        [EnumMember] BracketOpen = 4,
        [EnumMember] CloseBrackets = 5,
        [EnumMember] Empty = 6,
        [EnumMember] EndsWith = 7,
        [EnumMember] EqualCaseInsensitive = 8,
        [EnumMember] Exactmatch = 9,
        [EnumMember] GeoIntersects = 10,
        [EnumMember] GeoWithin = 11,
        [EnumMember] GreaterThan = 12,
        [EnumMember] GreaterThanOrEqual = 13,
        [EnumMember] In = 14,
        [EnumMember] LessThan = 15,
        [EnumMember] LessThanOrEqual = 16,
        [EnumMember] Like = 17,
        [EnumMember] NotEquals = 18,
        /// <summary>
        /// SearchParam.CreateItemTypeParam uses this operator with value 1 for ItemType.All.
        /// </summary>
        [EnumMember] QueryMatchAll = 19,
        [EnumMember] Script = 20,
        [EnumMember] StartBrackets = 21,
        [EnumMember] StartsWith = 22,
        [EnumMember] GreaterThanEqual = 23,
        [EnumMember] GreaterOrEqual = 24,
        [EnumMember] LessOrEqual = 25,
    }
}
