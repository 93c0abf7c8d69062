using System.Runtime.Serialization;

namespace Nornenia.Unify.Common.Search
{
    /// <summary>
    /// What a search parameter or sort addresses: an item property (Item), a format field (Field), ...
    /// </summary>
    [DataContract]
    public enum SearchNodeType
    {
        [EnumMember] Item = 0,
        [EnumMember] AbstractAttribute = 1,
        [EnumMember] All = 2,
        [EnumMember] Field = 3,
        [EnumMember] Leaf = 4,
        [EnumMember] Property = 5,
        [EnumMember] Raw = 6,
    }
}
