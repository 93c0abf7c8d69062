using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace inPoint.Web.Common.Config
{
    [ExcludeFromCodeCoverage]
    public class ServerHostConfig
    {
        /// <summary>
        /// Wildcard host listens on all addresses over https.
        /// </summary>
        public string Host { get; set; } = "https://*";
        /// <summary>
        /// Empty by default, meaning no base path.
        /// </summary>
        public string Basename { get; set; } = "";

        /// <summary>
        ///     Valid IP addresses
        /// </summary>
        public List<string> ProxyIPs { get; set; } = new List<string>();

        /// <summary>
        ///     Valid IP ranges
        /// </summary>
        public List<string> ProxyIPRanges { get; set; } = new List<string>();

        /// <summary>
        ///     Enable HSTS https://developer.mozilla.org/en-US/docs/Web/HTTP/Headers/Strict-Transport-Security
        ///     -1 = disabled
        ///     30 = 1 month
        ///     365 = 1 year
        /// </summary>
        public int HstsMaxAgeDays { get; set; } = -1;

        /// <summary>
        /// 0 when not configured.
        /// </summary>
        public int Port { get; set; }
        public string Cert_sign { get; set; }

        /// <summary>
        ///     Read Remote IP from HTTP header field when using reverse proxy
        /// </summary>
        public bool UseProxy { get; set; }
    }
}
