using System.Configuration;

namespace Nornenia.Archive.Common
{
    public partial class NorneniaArchiveConnect
    {
        /// <summary>Application setting that names the archive configuration file.</summary>
        public const string ConfigFileSetting = "NorneniaArchive.ConfigFile";

        /// <summary>
        /// The archive configuration file (the archives and units that Nornenia.Archive.Config.Client.ConfigurationService
        /// reads, and the settings Nornenia.Archive.NorneniaArchiveAccessInt builds its access from), from the
        /// application setting "NorneniaArchive.ConfigFile"; null when it is not set, which means the
        /// application's own configuration and no archive list file.
        /// </summary>
        public static string ConfigFile
        {
            get
            {
                string value = ConfigurationManager.AppSettings[ConfigFileSetting];
                return string.IsNullOrWhiteSpace(value) ? null : value.Trim();
            }
        }
    }
}
