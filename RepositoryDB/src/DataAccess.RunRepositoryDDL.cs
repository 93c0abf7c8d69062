using System.Data;
using Nornenia.DB; using static Nornenia.DB.DBAccess;

namespace RepositoryDB
{
    public partial class DataAccess
    {
        /// <summary>
        /// Runs a create statement of the repository import (table or permission table): the callers in
        /// ImportRepositoryItem create, they do not roll back, so rollbackDDL is false.
        /// </summary>
        public int RunRepositoryDDL(DBConnectionLogger con, IDbTransaction trans, string schema, string repTableName, string owner, string repositoryDDL)
        {
            return RunRepositoryDDL(con, trans, schema, repTableName, owner, repositoryDDL, false);
        }
    }
}
