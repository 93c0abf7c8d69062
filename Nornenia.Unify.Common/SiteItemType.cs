using System.Runtime.Serialization;

namespace Nornenia.Unify.Common
{
    /// <summary>
    /// What a site item stands for: a shared site or a user's personal area (SiteItem.ItemType; UnifyWcf
    /// names the values as Nornenia.API.ItemType.Site / .Personal). None (0) is unset.
    /// </summary>
    [DataContract]
    public enum SiteItemType
    {
        [EnumMember] None = 0,
        [EnumMember] Site = 1,
        [EnumMember] Personal = 2,
    }
}
