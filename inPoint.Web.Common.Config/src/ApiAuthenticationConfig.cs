/*
 * Holds settings for API clients, with one Admin client created under a fixed client id; each
 * client's lists of allowed addresses and address ranges start empty.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace inPoint.Web.Common.Config
{
    [ExcludeFromCodeCoverage]
    public class ApiAuthenticationConfig
    {
        public CoreApiAuthenticationConfig Admin { get; set; } = new CoreApiAuthenticationConfig("inPoint.Core.AdminAPI.Client");
    }

    [ExcludeFromCodeCoverage]
    public class CoreApiAuthenticationConfig
    {
        public CoreApiAuthenticationConfig(string clientId)
        {
            ClientId = clientId;
            ClientSecret = ClientId;
        }

        /// <summary>
        /// 3600 by default, the same value the workflow client's lifetime uses and marks as one
        /// hour.
        /// </summary>
        public int AccessTokenLifetime { get; set; } = 3600;

        public List<string> AllowIPs { get; set; } = new List<string>();

        public List<string> AllowIPRanges { get; set; } = new List<string>();

        public string ClientId { get; set; }

        /// <summary>
        ///     Secret does not need to be a secret, it defaults to the client id
        /// </summary>
        public string ClientSecret { get; set; }
    }
}
