/*
 * Holds general web settings; most have no default, and CoreUrl starts as null rather than taking
 * the value of the DEFAULT_COREURL constant.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;

namespace inPoint.Web.Common.Config
{
    [ExcludeFromCodeCoverage]
    public class GeneralConfig
    {
        public const string DEFAULT_COREURL = "https://localhost:8443";

        private string _configFile = "C:\\Program Files (x86)\\Example Vendor Software\\Nornenia.Storage\\Web\\web.config";
        public string Api { get; set; } = "/__api";

        /// <summary>
        /// Marked obsolete with the error flag set to true, so any use of it fails to compile; the
        /// setter would resolve a relative value against the current directory through
        /// Path.GetFullPath.
        /// </summary>
        [Obsolete("not needed", true)]
        public string ConfigFile {
            get => _configFile; set => _configFile = Path.GetFullPath(value);
        }

        [Obsolete("#55878 replaced by Microsoft.FeatureManagement", true)]
        public List<string> Features { get; set; } = new List<string>();
        public string CoreUrl { get; set; }
        public string LicensePath { get; set; }
        public long SecureParamsTimeoutSeconds { get; set; }
        public string SecureParamsSecret { get; set; }

        /// <summary>
        ///     allow embedding of client ui in iframe from another domains
        ///     use GeneralConfig.SecureParamsSecret as secret for configuration
        /// </summary>
        public bool AllowEmbedding { get; set; }

        /// <summary>
        /// Null by default, unlike the settings objects elsewhere that start as new instances, so
        /// code reading it has to handle null.
        /// </summary>
        public LocalContactConfig LocalContactInfo { get; set; }
    }
}
