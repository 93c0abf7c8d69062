using System.Data;
using Nornenia.DB;

namespace Nornenia.Archive
{
    /// <summary>
    /// Members of the archive session that hand out or take over a connection to an archive's database.
    /// </summary>
    public partial interface INorneniaArchive
    {
        /// <summary>A new, open connection to the database of the archive; the caller disposes it.</summary>
        DBAccess.NorneniaDBConnection GetDbConnection(short archiveId);

        /// <summary>
        /// Makes the session use the caller's connection (and transaction, may be null) for the archive, so
        /// its changes commit or roll back together with the caller's own statements.
        /// </summary>
        void SetDbConnection(short archiveId, DBAccess.NorneniaDBConnection connection, IDbTransaction transaction);
    }
}
