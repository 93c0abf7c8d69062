namespace inPoint.Core.Shared
{
    /// <summary>
    /// Authentication scheme names of the core API: Basic (user name and password from the
    /// "Authentication:basic" settings) and API key ("Authentication:apiKeys").
    /// </summary>
    public static partial class Schemes
    {
        public const string CoreSchemeName = BasicAuthenticationHandler.AuthenticationScheme;

        public const string CoreKeySchemeName = ApiKeyAuthenticationHandler.AuthenticationScheme;

        /// <summary>The HTTP bearer scheme named in the swagger document: the HTTP scheme's own (lower-case)
        /// name, which is also the definition's key beside the OAuth2 "Bearer" definition.</summary>
        public const string Bearer = "bearer";
    }
}
