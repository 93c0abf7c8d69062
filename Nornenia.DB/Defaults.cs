namespace Nornenia.DB
{
    /// <summary>
    /// Names of the standard columns that repository (document and folder) tables may carry.
    /// </summary>
    public static partial class Defaults
    {
        public const string DELETED_COLUMN_NAME = "DELETED";
        public const string ACL_ID_COLUMN_NAME = "ACL_ID";
        public const string FORMAT_ID_COLUMN_NAME = "FORMAT_ID";
        public const string CREATOR_ID_COLUMN_NAME = "CREATOR_ID";
    }
}
