using System;
using System.Diagnostics.CodeAnalysis;

namespace inPoint.Web.Common.Config
{
    [ExcludeFromCodeCoverage]
    public class UrlsConfig
    {
        /// <summary>
        /// Member names match the Uri property names below, and the numbers are fixed so stored
        /// values keep their meaning.
        /// </summary>
        public enum Service
        {
            inPointWeb = 0,
            inPointCore = 1,
            inPointWF = 2,
            inPointIdentity = 3,
            inPointCloudSync = 4,
            // Used by SettingsController: the same services under their short names.
            Web = inPointWeb,
            IdentityServer = inPointIdentity
        }

        /// <summary>
        ///     allows use of insecure ssl protocols (old hardware)
        /// </summary>
        public bool AllowUnsafeSslProtocols { get; set; }

        /// <summary>
        ///     URL to external webdav, email attachments, workflow
        /// </summary>
        public Uri inPointWeb { get; set; }

        /// <summary>
        ///     URL to internal rest api of core
        /// </summary>
        public Uri inPointCore { get; set; }

        /// <summary>
        ///     URL to external workflow communication web-hook
        /// </summary>
        public Uri inPointWF { get; set; }

        /// <summary>
        ///     URL to internal identity server of core
        /// </summary>
        public Uri inPointIdentity { get; set; }

        /// <summary>
        ///     URL to internal rest api of cloud-sync agent
        /// </summary>
        public Uri inPointCloudSync { get; set; }
    }
}
