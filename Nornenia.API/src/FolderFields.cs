namespace Nornenia.API
{
    /// <summary>
    /// Numeric ids of built-in folder fields.
    /// </summary>
    public enum FolderFields : int 
    { 
        WEBDAVNAME = 0,
        NORNENIA_SHARE_ID = 1,
        // Used by the docdesk module. The names are used as column names
        // (ToString()), so each has a value of its own.
        Id = 2,
        Deleted = 3,
        GlobalNorneniaFullPath = 4,
        // Used by the search engine; the numbers are this project's own.
        DAV_DEF_FIELD = 5,
        ID = 6
    }
}
