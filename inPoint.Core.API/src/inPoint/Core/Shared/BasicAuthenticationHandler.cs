/*
 * Authenticates HTTP Basic credentials against the basic list of the injected
 * AuthenticationConfig. Credentials are accepted only over HTTPS: the Authorization header is
 * parsed, base64-decoded and split into user name and password. Both parts are matched with
 * FixedTimeEquals. The matching entry must be enabled and, if it lists IPs, must allow the
 * caller's address. On success the principal is named after the entry's userName, and an
 * impersonation identity read from the request is added when the entry allows it. Parse and decode
 * errors become Fail results.
 */
using inPoint.Core.Config;
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Linq;
using System.Net.Http.Headers;
using System.Security.Claims;
using System.Text;
using System.Text.Encodings.Web;
using System.Threading.Tasks;

namespace inPoint.Core.Shared
{
    /// <summary>
    /// Basic Auth Middleware
    /// </summary>
    public class BasicAuthenticationHandler : AuthenticationHandler<AuthenticationSchemeOptions>
    {
        public const string AuthenticationScheme = "BasicAuthentication";
        private readonly AuthenticationConfig _authConfig;
        private readonly ILogger<BasicAuthenticationHandler> _logger;

        public BasicAuthenticationHandler(
                                            IOptionsMonitor<AuthenticationSchemeOptions> options,
                                            ILoggerFactory logger,
                                            UrlEncoder encoder,
                                            ISystemClock clock,
                                            IOptions<AuthenticationConfig> authConfig
                                        ) : base(options, logger, encoder, clock)
        {
            _authConfig = authConfig.Value;
            _logger = logger.CreateLogger<BasicAuthenticationHandler>();
        }

        /// <summary>
        /// Delegates to the base challenge unchanged.
        /// </summary>
        protected override Task HandleChallengeAsync(AuthenticationProperties properties)
        {
            return base.HandleChallengeAsync(properties);
        }

        protected override async Task<AuthenticateResult> HandleAuthenticateAsync()
        {
            //Jestli je uživatel uz autentizovaný, nezkoušet autentizaci znova
            if (Request.HttpContext.User.Identity.IsAuthenticated)
            {
                // A principal set by an earlier scheme is left as is.
                return AuthenticateResult.NoResult();
            }

            // Without an Authorization header this scheme stays out of the way and does not fail
            // the request.
            if (!Request.Headers.ContainsKey("Authorization"))
            {
                return AuthenticateResult.NoResult();
            }

            // Over plain HTTP the header is ignored entirely, giving NoResult instead of Fail, so
            // a request sent without TLS is left unauthenticated by this scheme.
            if (!Request.IsHttps)
            {
                _logger.LogWarning($"Not HTTPS, skip Basic Authentication");
                return AuthenticateResult.NoResult();
            }

            string userName = null;
            ClaimsIdentity impersonationIdentity = null;
            try
            {
                // Parse throws on a malformed header, which the catch turns into Fail.
                var authHeader = AuthenticationHeaderValue.Parse(Request.Headers["Authorization"]);
                // The comparison is ordinal and case-sensitive, so a scheme written as "basic" is
                // passed over with NoResult.
                if (authHeader.Scheme != "Basic")
                {
                    return AuthenticateResult.NoResult();
                }
                // A missing parameter or invalid base64 throws here and ends in the catch as Fail.
                var credentialBytes = Convert.FromBase64String(authHeader.Parameter);
                // The limit of 2 keeps colons inside the password: "bob:a:b" gives user "bob" and
                // password "a:b".
                var credentials = Encoding.UTF8.GetString(credentialBytes).Split(new[] { ':' }, 2);
                var incomingUserName = credentials[0];
                // Decoded text with no colon yields a single element, so this index throws and the
                // request fails through the catch.
                var incomingPassword = credentials[1];

                //Query All Basic Enabled Users
                BasicAuthenticationConfig authConfig = _authConfig.basic
                                                .FirstOrDefault(cred => FixedTimeEquals(cred.userName, incomingUserName)
                                                & FixedTimeEquals(cred.password, incomingPassword));
                // The non-short-circuit & runs both comparisons for every entry, so the timing
                // does not show whether the user name alone matched.
                if (authConfig == null)
                {
                    _logger.LogWarning($"Invalid BasicAuth User:[{incomingUserName}] for [{Request.Host.Value}].");
                    return AuthenticateResult.Fail("Invalid authentication");
                }
                if (!authConfig.enabled)
                {
                    _logger.LogWarning($"BasicAuth User:[{incomingUserName}] deactivated for [{Request.Host.Value}].");
                    return AuthenticateResult.Fail("Invalid authentication");
                }

                //Kontrola IP adresy
                if (authConfig.ParsedIPs.Count > 0)
                {
                    // An empty ParsedIPs list places no address restriction on the user.
                    if (!FirewallExtension.MatchesAnyIPAddress(authConfig.ParsedIPs, Request.HttpContext.Connection.RemoteIpAddress))
                    {
                        _logger.LogWarning($"BasicAuth User:[{incomingUserName}] not allowed for IP [{Request.HttpContext.Connection.RemoteIpAddress}].");
                        return AuthenticateResult.Fail("Invalid authentication");
                    }
                }
                userName = authConfig.userName;
                if (authConfig.allowImpersonation)
                {
                    impersonationIdentity = ImpersonationIdentity.GetImpersonationIdentity(Request);
                }
            }
            catch (Exception ex)
            {
                // Any exception in parsing, lookup, the IP match or impersonation becomes Fail
                // rather than propagating.
                _logger.LogError(ex, $"Error authenticating BasicAuth for [{Request.Host.Value}].");
                return AuthenticateResult.Fail("Error in authentication");
            }
            // Reached only when the matching entry's configured userName is null.
            if (userName == null)
            {
                _logger.LogWarning("BasicAuth username not found.");
                return AuthenticateResult.Fail("Invalid authentication");
            }

            //Pokud jsme tady, tak z tohohle mi vychází, že budeme ok a máme co autorizovat
            var claims = new[] { new Claim(ClaimTypes.Name, userName) };
            var identity = new ClaimsIdentity(claims, Scheme.Name);
            var principal = new ClaimsPrincipal(identity);

            //Pokud je impersonation povolena, pak forensic identity
            if (impersonationIdentity != null)
            {
                // The impersonation identity is a second identity; principal.Identity remains the
                // Basic identity with the Name claim.
                principal.AddIdentity(impersonationIdentity);
            }

            return AuthenticateResult.Success(new AuthenticationTicket(principal, Scheme.Name));
        }

        /// <summary>
        /// Same constant-time comparison as in ApiKeyAuthenticationHandler: length difference
        /// folded into diff, then every common position XORed in without an early exit.
        /// </summary>
        private static bool FixedTimeEquals(string expected, string actual)
        {
            int expectedLength = expected.Length;
            if (actual == null)
            {
                return false;
            }
            int diff = expectedLength ^ actual.Length;
            for (int i = 0; i < expectedLength && i < actual.Length; i++)
            {
                diff |= expected[i] ^ actual[i];
            }
            return diff == 0;
        }
    }
}
