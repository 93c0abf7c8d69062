/*
 * Authenticates requests by an API key passed in the "apiKey" query-string parameter, checked
 * against the apiKeys list of the injected AuthenticationConfig. HandleAuthenticateAsync takes the
 * first configured entry whose key equals the value. That entry must be enabled and, if it lists
 * IPs, the caller's remote address must match one of them. Only then does it build a principal
 * named after the entry's userName, adding an impersonation identity read from the request when
 * the entry allows it. Keys are compared through FixedTimeEquals, and the config and logger
 * captured at construction serve every request.
 */
using inPoint.Core.Config;
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Linq;
using System.Security.Claims;
using System.Text.Encodings.Web;
using System.Threading.Tasks;

namespace inPoint.Core.Shared
{
    /// <summary>
    /// ApiKeyAuth Middleware
    /// </summary>
    public class ApiKeyAuthenticationHandler : AuthenticationHandler<AuthenticationSchemeOptions>
    {
        /// <summary>
        /// Public name for this scheme; the ticket itself is issued under Scheme.Name, the name the
        /// handler was registered with.
        /// </summary>
        public const string AuthenticationScheme = "ApiKeyAuthentication";
        private readonly AuthenticationConfig _authConfig;
        private readonly ILogger<ApiKeyAuthenticationHandler> _logger;

        public ApiKeyAuthenticationHandler(
                                            IOptionsMonitor<AuthenticationSchemeOptions> options,
                                            ILoggerFactory logger,
                                            UrlEncoder encoder,
                                            ISystemClock clock,
                                            IOptions<AuthenticationConfig> authConfig
                                        ) : base(options, logger, encoder, clock)
        {
            // The options value is read once here and used for every key lookup this instance
            // makes.
            _authConfig = authConfig.Value;
            _logger = logger.CreateLogger<ApiKeyAuthenticationHandler>();
        }

        protected override async Task<AuthenticateResult> HandleAuthenticateAsync()
        {
            //Jestli je uživatel uz autentizovaný, nezkoušet autentizaci znova
            if (Request.HttpContext.User.Identity.IsAuthenticated)
            {
                // NoResult leaves a principal set by an earlier scheme untouched instead of
                // replacing or failing it.
                return AuthenticateResult.NoResult();
            }

            // Store our authorization header values for later use.
            if (Request.Query.TryGetValue("apiKey", out var apiKeyHeaderValue))
            {
                // The key comes from the query string, not a header; a request with no apiKey
                // parameter skips this block and ends with NoResult, left unauthenticated rather
                // than rejected.
                if (apiKeyHeaderValue.Count > 0)
                {
                    string userName = null;
                    ClaimsIdentity impersonationIdentity = null;
                    try
                    {
                        //Query All API Enabled Users
                        ApiKeyAuthenticationConfig authConfig = _authConfig.apiKeys
                                                        .FirstOrDefault(cred => FixedTimeEquals(cred.apiKey, (string)apiKeyHeaderValue));
                        // With duplicate keys in config the earliest entry wins, so if it is
                        // disabled the request fails even when a later duplicate is enabled.
                        if (authConfig == null)
                        {
                            _logger.LogWarning($"Invalid ApiKey for [{Request.Host.Value}].");
                            return AuthenticateResult.Fail("Invalid authentication");
                        }
                        if (!authConfig.enabled)
                        {
                            _logger.LogWarning($"ApiKey deactivated for [{Request.Host.Value}].");
                            return AuthenticateResult.Fail("Invalid authentication");
                        }

                        //kontrola IP adresy
                        if (authConfig.ParsedIPs.Count > 0)
                        {
                            // An empty ParsedIPs list means the key is not restricted by address;
                            // otherwise the remote address must match at least one entry.
                            if (!FirewallExtension.MatchesAnyIPAddress(authConfig.ParsedIPs, Request.HttpContext.Connection.RemoteIpAddress))
                            {
                                _logger.LogWarning($"ApiKey not allowed for IP [{Request.HttpContext.Connection.RemoteIpAddress}].");
                                return AuthenticateResult.Fail("Invalid authentication");
                            }
                        }

                        // A null userName here is not caught at this point; it is rejected by the
                        // check after the try block.
                        userName = authConfig.userName;
                        if (authConfig.allowImpersonation)
                        {
                            impersonationIdentity = ImpersonationIdentity.GetImpersonationIdentity(Request);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any exception from the lookup, the IP match or reading the impersonation
                        // identity becomes a Fail result instead of propagating out of the
                        // handler.
                        _logger.LogError(ex, $"Error authenticating apiKey for [{Request.Host.Value}].");
                        return AuthenticateResult.Fail("Error in authentication");
                    }
                    // Reached only when a matching, enabled, allowed entry has a null userName.
                    if (userName == null)
                    {
                        _logger.LogWarning($"ApiKey not found.");
                        return AuthenticateResult.Fail("Invalid authentication");
                    }

                    //Pokud jsme tady, tak to z tohohle mě vypadá, že jsme ok a máme co autorizovat
                    var claims = new Claim[] { new Claim(ClaimTypes.Name, userName) };
                    var identity = new ClaimsIdentity(claims, Scheme.Name);
                    var principal = new ClaimsPrincipal(identity);
                    //Pokud je impersonation povolena, pak forensic identity
                    if (impersonationIdentity != null)
                    {
                        // Added as a second identity, so principal.Identity still returns the
                        // API-key identity carrying the Name claim.
                        principal.AddIdentity(impersonationIdentity);
                    }
                    return AuthenticateResult.Success(new AuthenticationTicket(principal, Scheme.Name));
                }
            }
            // No apiKey parameter, or one with no values, gives NoResult so other schemes can
            // still authenticate the request.
            return AuthenticateResult.NoResult();
        }

        /// <summary>
        /// Compares the full common length without an early exit and folds the length difference
        /// into the result, so the time taken does not depend on where the strings first differ.
        /// </summary>
        private static bool FixedTimeEquals(string expected, string actual)
        {
            int expectedLength = expected.Length;
            if (actual == null)
            {
                return false;
            }
            // Any length mismatch makes diff nonzero before the loop. "ab" against "abc" gives 2^3
            // = 1, so the result is false even though the common prefix matches; "abc" against
            // "abd" starts at 0 and the last step ORs in 'c'^'d' = 1.
            int diff = expectedLength ^ actual.Length;
            for (int i = 0; i < expectedLength && i < actual.Length; i++)
            {
                diff |= expected[i] ^ actual[i];
            }
            return diff == 0;
        }
    }
}
