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
        RemoveDocumentShare
    }
}
