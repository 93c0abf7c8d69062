using System.Runtime.Serialization;

namespace Nornenia.Unify.Common.Search
{
    /// <summary>
    /// Where a search looks: the whole tenant, the current item uri (and below), a site, ...
    /// </summary>
    [DataContract]
    public enum SearchScope
    {
        [EnumMember] WHOLE_TENANT = 0,
        [EnumMember] CurrentFolder = 1,
        [EnumMember] CurrentItemUri = 2,
        [EnumMember] EntireSystem = 3,
        [EnumMember] Folder = 4,
        [EnumMember] Hierarchies = 5,
        [EnumMember] Recursive = 6,
        [EnumMember] SameTypeInSite = 7,
        [EnumMember] Site = 8,
        [EnumMember] shared = 9,
        [EnumMember] special = 10,
        [EnumMember] standard = 11,
    }
}
