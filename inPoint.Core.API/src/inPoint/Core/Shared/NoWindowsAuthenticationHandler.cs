using System.Text.Encodings.Web;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace inPoint.Core.Shared
{
    /// <summary>
    /// Takes the place of the Windows ("Windows") scheme when the host has none: without HTTP.sys
    /// (IISPATH set) and outside IIS the API policy still names the scheme, so it answers "no
    /// result" and the other schemes of the policy (API key, Basic, bearer) decide.
    /// </summary>
    public partial class NoWindowsAuthenticationHandler : AuthenticationHandler<AuthenticationSchemeOptions>
    {
        public NoWindowsAuthenticationHandler(IOptionsMonitor<AuthenticationSchemeOptions> options, ILoggerFactory logger, UrlEncoder encoder, ISystemClock clock)
            : base(options, logger, encoder, clock)
        {
        }

        protected override Task<AuthenticateResult> HandleAuthenticateAsync() => Task.FromResult(AuthenticateResult.NoResult());
    }
}
