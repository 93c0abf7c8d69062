namespace Nornenia.Archive.API
{
    /// <summary>
    /// Kind of the item an element link points at. Stored as an int (a document link is 1); None means
    /// "any item" in look-ups. Several callers use other names for the same kind; each points at one value.
    /// </summary>
    public enum LinkItemType
    {
        Unknown = -1,
        None = 0,
        All = None,
        Document = 1,
        DOCUMENT = Document,
        litDocument = Document,
        otDocument = Document,
        HierarchyLevel = 2,
        SearchForm = 3,
        Workflow = 4,
        Element = 5,
        ITEM = Element,
        otElement = Element,
        Folder = 6,
        RepositoryItemType = 7,
    }
}
