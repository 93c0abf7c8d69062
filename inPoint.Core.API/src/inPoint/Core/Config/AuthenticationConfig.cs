/*
 * Groups the authentication settings: two default user names plus the lists of API-key and
 * basic-auth entries.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace inPoint.Core.Config;

[ExcludeFromCodeCoverage]
public class AuthenticationConfig
{
    public AuthenticationConfig()
    {
    }

    /// <summary>
    /// Both user-name properties default to the same looked-up string. apiKeys and basic stay null
    /// unless they are set.
    /// </summary>
    public string CoreApiUserName { get; set; } = A.c8db280583fd7d850a757dd1fd6227327.c228c8763204645ab222869cbc4cd9275(2809);

    public string AdminApiUserName { get; set; } = A.c8db280583fd7d850a757dd1fd6227327.c228c8763204645ab222869cbc4cd9275(2809);

    public List<ApiKeyAuthenticationConfig> apiKeys { get; set; }

    public List<BasicAuthenticationConfig> basic { get; set; }
}
