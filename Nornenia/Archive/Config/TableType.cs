namespace Nornenia.Archive.Config
{
    /// <summary>
    /// The tables that the archive configuration keeps per archive unit; <see cref="Client.ConfigurationService.GetTableName"/>
    /// gives their names. Written from the callers in RepositoryDB.
    /// </summary>
    public enum TableType
    {
        /// <summary>The table of a unit's document descriptions.</summary>
        TABLE_DOCUMENTS = 1,
        /// <summary>The table of files kept outside the archive (the unit's info table).</summary>
        TABLE_EXTERNAL_FILES = 2
    }
}
