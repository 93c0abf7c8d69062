using System;
using Nornenia.DB;

namespace Nornenia.Archive
{
    /// <summary>
    /// The process-wide archive access for the server's own jobs (fulltext indexer, loader, unit creation),
    /// built from the configuration file last given to <see cref="ResetConfiguration"/> (the application's
    /// configuration until then).
    /// </summary>
    public static partial class NorneniaArchiveAccessInt
    {
        private static readonly object Sync = new object();
        private static string _configFile;
        private static NorneniaArchiveAccess _single;

        /// <summary>The shared access, built on first use.</summary>
        public static NorneniaArchiveAccess Single
        {
            get
            {
                lock (Sync)
                {
                    if (_single == null)
                    {
                        _single = ArchiveClient.CreateFromConfig(_configFile).Connect();
                    }
                    return _single;
                }
            }
        }

        /// <summary>The configuration file the shared access is built from; null for the application's configuration.</summary>
        public static string ConfigFile
        {
            get { lock (Sync) { return _configFile; } }
        }

        /// <summary>
        /// Makes the shared access use <paramref name="configFile"/> (null: the application's configuration).
        /// <paramref name="connectNow"/> builds it at once, so a bad configuration throws here;
        /// <paramref name="reloadArchives"/> makes the server read its archives and units again (after a unit
        /// was created or changed); <paramref name="recreate"/> replaces an access already built. The
        /// optional <paramref name="context"/> is the database context of the caller's change; the server
        /// reads its configuration per call, so nothing of it is needed here.
        /// </summary>
        public static void ResetConfiguration(string configFile, bool connectNow, bool reloadArchives, bool recreate, DBAccess.DBContextLogger context = null)
        {
            NorneniaArchiveAccess current;
            lock (Sync)
            {
                bool fileChanged = !string.Equals(_configFile, configFile, StringComparison.OrdinalIgnoreCase);
                _configFile = configFile;
                if (recreate || fileChanged)
                {
                    _single = null;
                }
                current = _single;
            }
            if (reloadArchives && current != null)
            {
                current.Server.ResetConfiguration();
            }
            if (connectNow)
            {
                current = Single;
            }
        }
    }
}
