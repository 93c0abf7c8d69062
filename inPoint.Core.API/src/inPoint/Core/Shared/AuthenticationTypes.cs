namespace inPoint.Core.Shared
{
    /// <summary>
    /// ClaimsIdentity.AuthenticationType values of the identities the program's schemes create; the
    /// principal conversion picks the user by them.
    /// </summary>
    public static partial class AuthenticationTypes
    {
        /// <summary>Windows identities from HTTP.sys / IIS integration (NTLM, also Negotiate's fallback).</summary>
        public const string WindowsAuth = "NTLM";

        /// <summary>Bearer tokens of the core API scheme (ApiTokenAuthenticationExtension).</summary>
        public const string JwtBearer = "CoreApiScheme";

        /// <summary>The API-key scheme (ApiKeyAuthenticationHandler, registered as Schemes.CoreKeySchemeName).</summary>
        public const string ApiKey = Schemes.CoreKeySchemeName;
    }
}
