namespace Nornenia.API
{
    /// <summary>
    /// Numeric ids of built-in folder fields.
    /// </summary>
    public enum FolderFields : int 
    { 
        WEBDAVNAME = 0,
        NORNENIA_SHARE_ID = 1,
        // Appended for the callers in part 003 (docdeskmodule). The names are used as column names
        // (ToString()), so each has a value of its own.
        Id = 2,
        Deleted = 3,
        GlobalNorneniaFullPath = 4,
        // Appended for the callers in part 027 (search engine); the numbers are this project's own.
        DAV_DEF_FIELD = 5,
        ID = 6
    }
}
