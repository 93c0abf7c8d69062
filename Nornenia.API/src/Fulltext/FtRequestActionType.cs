namespace Nornenia.API.Fulltext
{
    /// <summary>
    /// Values are implicit; inserting a member shifts every later number.
    /// </summary>
    public enum FtRequestActionType
    {
        Insert,
        Update,
        Delete,
        DeleteLevel,
        DeleteHierarchy,
        DeleteLogical,
        UnDeleteLogical,
        IndexFolderRecursive,
        IndexFolder,
        DeleteFolderLogical,
        UnDeleteFolderLogical,
        DeleteFolder,
        UpdateFolder,
        ShareFolder,
        RemoveFolderShare,
        ShareDocument,
        RemoveDocumentShare,
        // Used by HierarchyModule and NorneniaWCF. The number is
        // passed to the writeFtRequest procedure as @action; spellings of an existing action share its value.
        DELETE = Delete,
        create = Insert,
        Modify = Update,
        ITEM_CREATE = 17,
        ITEM_DELETE = 18,
        ITEM_REINDEX = 19,
        DOCUMENT_CREATE_UNSAFE = 20,
        DOCUMENT_DELETE_SAFE = 21,
        DOCUMENT_DELETE_SAFE_UNDO = 22,
        Purge = 23,
        RefreshTable = 24,
        UNLOAD = 25,
        UpdateMemberStatus = 26,
        fta_ItemAddContent = 27,
        fta_ItemRemove = 28,
        fta_ItemSetInfo = 29,
        fta_ItemUpdateContent = 30,
        Write = 31,
        AddDocumentFt = 32,
        AddOrUpdateFolderFt = 33
    }
}
