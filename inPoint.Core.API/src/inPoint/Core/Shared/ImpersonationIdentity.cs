using System.Security.Claims;
using Microsoft.AspNetCore.Http;

namespace inPoint.Core.Shared
{

    /// <summary>
    ///     Impersonation
    /// </summary>
    public static class ImpersonationIdentity
    {
        /// <summary>
        ///     Header for impersonation
        /// </summary>
        public const string ImpersonationHeader = "X-Impersonation";

        /// <summary>
        ///     Authentication
        /// </summary>
        public const string AuthenticationType = "impersonation";

        /// <summary>
        ///     Get impersonation identity
        /// </summary>
        /// <param name="Request">Contains HTTP Request information</param>
        /// <returns>Claim identity</returns>
        public static ClaimsIdentity GetImpersonationIdentity(HttpRequest Request)
        {
            // Without the header this returns null, so callers must check for null before adding
            // the identity.
            if (Request.Headers.ContainsKey(ImpersonationHeader))
            {
                Claim[] claims = {
                    new Claim("Impersonator", Request.Headers[ImpersonationHeader])
                };

                // This authentication type is what LogEnricherFilter looks for to find the
                // impersonator.
                return new ClaimsIdentity(claims, AuthenticationType);
            }

            return null;
        }
    }

}
