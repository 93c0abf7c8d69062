namespace RepositoryConstants
{
    /// <summary>
    /// Parameter names of the repository catalogue's procedures and commands, in the "@p_" form that the
    /// callers use for the other parameters (@p_RepositoryID, @p_InternalId, ...; see the parameter notes
    /// of RepositoryDB.DataAccess.InsertRepositoryField).
    /// </summary>
    public static partial class RepField
    {
        public const string Key = "@p_RepositoryKey";
        public const string Name = "@p_RepositoryName";
        public const string Description = "@p_Description";
        public const string Owner = "@p_Owner";
        public const string TableName = "@p_TableName";
        public const string ArchiveName = "@p_ArchiveName";
        public const string SQLColumnName = "@p_SQLColumnName";
        public const string PrimaryKey = "@p_PrimaryKey";
    }
}
