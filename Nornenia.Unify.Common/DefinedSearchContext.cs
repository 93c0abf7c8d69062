using System.Runtime.Serialization;

namespace Nornenia.Unify.Common
{
    /// <summary>
    /// What a client search runs in (SearchURI.SearchContext): a site, a hierarchy, a folder or
    /// element, a document list, a category facet or a schema search. Used by the Unify service's SearchManager.
    /// </summary>
    [DataContract]
    public enum DefinedSearchContext
    {
        [EnumMember] NotSet = 0,
        [EnumMember] SiteSearch = 1,
        [EnumMember] Hierarchy = 2,
        [EnumMember] Folder = 3,
        [EnumMember] Element = 4,
        [EnumMember] SelectedElement = 5,
        [EnumMember] Document = 6,
        [EnumMember] Category = 7,
        [EnumMember] CaseInSearch = 8,
        [EnumMember] SchemaSearch = 9,
    }
}
