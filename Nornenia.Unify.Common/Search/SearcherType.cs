using System.Runtime.Serialization;

namespace Nornenia.Unify.Common.Search
{
    /// <summary>
    /// Which searcher of the fulltext service runs a query. The values are the same as those of the
    /// fulltext service proxy's SearcherType (SearchManager.ConvertSearcherType casts between them).
    /// </summary>
    [DataContract]
    public enum SearcherType
    {
        [EnumMember] NotSet = 0,
        [EnumMember] Detail = 1,
        [EnumMember] Combined = 2,
        [EnumMember] BodyOnly = 3,
        [EnumMember] MetaDataOnly = 4,
        [EnumMember] Folder = 5,
        [EnumMember] FolderAndCombined = 6,
    }
}
