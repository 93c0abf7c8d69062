/*
 * Registers JWT bearer authentication under the scheme name CoreApiScheme. Tokens are checked for
 * issuer, audience, lifetime and signature against an identity authority read from configuration.
 * When the configured authority is empty, fetchIdentityAuthority decides the outcome: true logs a
 * critical error and continues with an empty authority, false falls back to a built-in default.
 * After a token validates, any impersonation identity found on the request is added to the
 * principal. A failed authentication is logged with the caller's IP and answered with 401.
 */
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.Extensions.Logging;
using Microsoft.IdentityModel.Tokens;
using wpcommon;
using inPoint.Utils;
using System;
using System.Threading.Tasks;
using inPoint.Core.Shared;
using Microsoft.Extensions.DependencyInjection;

namespace inPoint.Core.API.Shared
{
    public static class ApiTokenAuthenticationExtension
    {
        /// <summary>
        /// The scheme name is repeated as literals in AddJwtBearer and AuthenticationType below
        /// rather than taken from this constant, so a rename must change all three places for
        /// callers using the constant to reach this handler.
        /// </summary>
        public const string AuthenticationScheme = "CoreApiScheme";

        public static void AddApiTokenAuth(this IServiceCollection services, ILogger logger, bool fetchIdentityAuthority)
        {
            var identityAuthority = ConfigurationFileManager.IdentityAuthority;
            if (String.IsNullOrEmpty(identityAuthority))
            {
                // With fetchIdentityAuthority true, the missing setting is only logged and
                // identityAuthority stays empty, so ValidIssuer and Authority below are empty as
                // well.
                if (fetchIdentityAuthority)
                    logger.LogCritical("IdentityAuthority není nastavena v konfiguračním souboru!");
                else
                {
                    logger.WithInformation("IdentityAuthority není nastavena v konfiguračním souboru! Použita výchozí výchozí adresa.").Log();
                    // The fallback value serves both as the expected token issuer and as the
                    // authority for metadata lookup.
                    identityAuthority = "https://identity.example:5000";
                }
            }
            // https://docs.microsoft.com/en-us/aspnet/core/security/authentication/configure-jwt-bearer-authentication?view=aspnetcore-2.1
            services.AddAuthentication()
                .AddJwtBearer("CoreApiScheme", options =>
                {
                    options.TokenValidationParameters = new TokenValidationParameters
                    {
                        // Authentication Type as Bearer
                        AuthenticationType = "CoreApiScheme",

                        // Validates if the expiration time is present on the token.
                        RequireExpirationTime = true,

                        // Validates if the Token has not expired
                        ValidateLifetime = true,

                        // Allow for some drift in server time
                        // (a lower value is better; we recommend two minutes or less)
                        ClockSkew = TimeSpan.FromMinutes(1),

                        // Validates the claim against the issuer
                        ValidateIssuer = true,

                        //The issuer who has supplied the token
                        ValidIssuer = identityAuthority,

                        // Whether the audience should be validated. Set to false for OIDC
                        ValidateAudience = true,
                        ValidAudience = "inpoint_core_api",

                        RequireSignedTokens = true,
                        ValidateIssuerSigningKey = true,
                    };

                    options.RequireHttpsMetadata = true;
                    // The handler fetches discovery metadata and signing keys from Authority, and
                    // RequireHttpsMetadata makes it reject an authority that is not HTTPS.
                    options.Authority = identityAuthority;
                    options.Events = new JwtBearerEvents
                    {
                        OnTokenValidated = context =>
                        {
                            // The impersonation identity is added alongside the token's identity,
                            // not in place of it, so the principal then holds both; null means the
                            // request carries no impersonation.
                            var claimsIdentity = ImpersonationIdentity.GetImpersonationIdentity(context.Request);
                            if (claimsIdentity != null)
                                context.Principal.AddIdentity(claimsIdentity);

                            return Task.CompletedTask;
                        },
                        OnAuthenticationFailed = context =>
                        {
                            // The authority can be empty here only when it was missing and
                            // fetchIdentityAuthority was true, so the two log messages tell these
                            // setups apart.
                            if (String.IsNullOrEmpty(identityAuthority))
                                logger.LogError(context.Exception, "Unsuccessful login with bearer token from {RemoteIpAddress}", context.HttpContext.Connection.RemoteIpAddress);
                            else
                                logger.LogError(context.Exception, "Unsuccessful login with bearer token from {RemoteIpAddress} with identity authority", context.HttpContext.Connection.RemoteIpAddress);
                            // The handler sets 401 directly and calls NoResult, so this scheme
                            // reports no result instead of a failure.
                            context.Response.StatusCode = 401;
                            context.NoResult();
                            return Task.CompletedTask;
                        }
                    };
                }
                );
        }
    }
}
