using System.Data;
using Nornenia.DB;
using static Nornenia.DB.DBAccess;

namespace workplace.server.repository
{
    /// <summary>
    /// The four-argument ImportRepositoryItem that Services.ImportRepository calls: the data access
    /// interface of RepositoryDB only has the form with import arguments, so this one imports
    /// without them (null), as RepositoryModule.ImportRepository does when it is given none.
    /// </summary>
    internal static class RepositoryDataAccessExtensions
    {
        internal static void ImportRepositoryItem(this RepositoryDB.IRepositoryDataAccess2 access, DBConnectionLogger con, IDbTransaction trans, string schema, HierarchyCommon.Repository rep)
        {
            access.ImportRepositoryItem(con, trans, schema, rep, null);
        }
    }
}
