namespace Nornenia.Unify.WCF
{
    /// <summary>
    /// The item types of a user's element links as UnifyWcf filters them (ElementLink.Type == (int)eLinkType.X);
    /// the numbers are those of Nornenia.Archive.API.LinkItemType (a search engine selection links a search form).
    /// </summary>
    internal enum eLinkType
    {
        Document = 1,
        HierarchyLevel = 2,
        SearchEngineSelection = 3,
        Workflow = 4,
        Element = 5,
        Folder = 6
    }
}
