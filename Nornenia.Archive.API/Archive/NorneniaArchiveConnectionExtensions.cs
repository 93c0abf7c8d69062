using Nornenia.DB;

namespace Nornenia.Archive
{
    // The archive on a caller's connection without a transaction (used by UnifyWcf).
    public static partial class NorneniaArchiveConnectionExtensions
    {
        /// <summary>Sets the connection the archive uses for <paramref name="archiveId"/>, outside any transaction.</summary>
        public static void SetDbConnection(this INorneniaArchive archive, short archiveId, DBAccess.NorneniaDBConnection connection)
        {
            archive.SetDbConnection(archiveId, connection, null);
        }
    }
}
