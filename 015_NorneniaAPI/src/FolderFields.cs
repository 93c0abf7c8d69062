namespace Nornenia.API
{
    /// <summary>
    /// Numeric ids of built-in folder fields.
    /// </summary>
    public enum FolderFields : int 
    { 
        WEBDAVNAME = 0,
        NORNENIA_SHARE_ID = 1
    }
}
