namespace Nornenia.Archive.Config.Client
{
    /// <summary>
    /// Hook asked before the archive configuration creates a table of an archive unit. The hook may
    /// change the table and index statements (passed by reference) and returns whether the table may be
    /// created. Written from RepositoryDB.CreateTableJumper.
    /// </summary>
    public partial interface ICreateTable
    {
        bool CreateTable(short unitId, string tableName, string tableDesc, ref string tableSql, ref string indexSql);
    }
}
