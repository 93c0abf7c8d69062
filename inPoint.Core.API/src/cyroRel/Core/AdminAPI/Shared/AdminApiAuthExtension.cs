/*
 * Registers the JWT bearer scheme and the authorization policy that AdminApiAuthorizeAttribute
 * points to. AddAdminApiAuth reads the identity authority from configuration. When that value is
 * empty, it logs a critical message and keeps the empty value if fetchIdentityAuthority is true;
 * otherwise it falls back to a fixed authority. Accepted tokens must be signed, unexpired, issued
 * by that authority and addressed to the admin API audience. After a token is validated, an
 * impersonation identity taken from the request may be added to the principal.
 */
using inPoint.Core.Shared;
using inPoint.Utils;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.IdentityModel.Tokens;
using System;
using System.Threading.Tasks;
using wpcommon;

namespace inPoint.Core.AdminAPI.Shared
{
    public static class AdminApiAuthExtension
    {
        /// <summary>
        /// AdminApiAuthorizeAttribute passes this name to its base, so renaming it here renames the
        /// policy that attribute requires.
        /// </summary>
        public const string PolicyName = "AdminApiPolicy";
        public const string AuthenticationScheme = "AdminApiScheme";

        public static void AddAdminApiAuth(this IServiceCollection services, ILogger logger, bool fetchIdentityAuthority)
        {
            string identityAuthority = ConfigurationFileManager.IdentityAuthority;
            if (string.IsNullOrEmpty(identityAuthority))
            {
                // When this is true and configuration is empty, identityAuthority stays empty, and
                // the empty value is used for both Authority and ValidIssuer below.
                if (fetchIdentityAuthority)
                {
                    logger.LogCritical("AdminApiServer: IdentityAuthority is missing in configuration, can not validate incomming access tokens!");
                }
                else
                {
                    logger.WithInformation("AdminApiServer: IdentityAuthority is missing in configuration, try our common IdentityServer by default!")
                          .Log();
                    identityAuthority = "https://identity.example";
                }
            }

            services.AddAuthentication()
                .AddJwtBearer(AuthenticationScheme, options =>
                {
                    // The one-minute ClockSkew means a token that expired 30 seconds ago is still
                    // accepted, while one that expired 90 seconds ago is rejected.
                    options.TokenValidationParameters = new TokenValidationParameters
                    {
                        AuthenticationType = AuthenticationScheme,
                        RequireExpirationTime = true,
                        ValidateLifetime = true,
                        ClockSkew = TimeSpan.FromMinutes(1),

                        ValidateIssuer = true,
                        ValidIssuer = identityAuthority,

                        ValidateAudience = true,
                        ValidAudience = "cyroRel Core: Admin API",

                        RequireSignedTokens = true,
                        ValidateIssuerSigningKey = true,
                    };

                    // The JWT handler fetches the authority's metadata and signing keys from this
                    // Authority, and RequireHttpsMetadata rejects a non-HTTPS authority address.
                    options.RequireHttpsMetadata = true;
                    options.Authority = identityAuthority;
                    options.Events = new JwtBearerEvents
                    {
                        OnTokenValidated = c =>
                        {
                            // The impersonation identity is added after the token identity, so the
                            // policy's AuthenticationType check still sees the token identity.
                            var impersonationIdentity = ImpersonationIdentity.GetImpersonationIdentity(c.Request);
                            if (impersonationIdentity != null)
                                c.Principal.AddIdentity(impersonationIdentity);
                            return Task.CompletedTask;
                        },
                        OnAuthenticationFailed = c =>
                        {
                            // This branch is reached only when fetchIdentityAuthority was true and
                            // configuration held no authority, because otherwise the fallback
                            // address replaced the empty value.
                            if (string.IsNullOrEmpty(identityAuthority))
                            {

                                logger.LogError(c.Exception, "AdminApiServer: AccessTokenValidation for {clientIp} failed. Check Issuer '{$Issuer}'. Does 'APPLICATION/site_identity.txt' exists? Self authority used!", c.HttpContext.Connection.RemoteIpAddress, identityAuthority);
                            }
                            else
                            {
                                logger.LogError(c.Exception, "AdminApiServer: AccessTokenValidation for {clientIp} failed. Check Issuer '{$Issuer}'", c.HttpContext.Connection.RemoteIpAddress, identityAuthority);
                            }
                            // The 401 status is set here directly, because NoResult leaves the
                            // request unauthenticated instead of raising the failure.
                            c.Response.StatusCode = 401;
                            // Do not set the principal so that the next middleware will be evaluated.
                            c.NoResult();
                            return Task.CompletedTask;
                        }
                    };
                });

            services.AddAuthorization(options =>
            {
                options.AddPolicy(PolicyName, policy =>
                {
                    policy.AddAuthenticationSchemes(AuthenticationScheme);
                    policy.RequireAuthenticatedUser();
                    // The assertion requires the AuthenticationType set in
                    // TokenValidationParameters, so a user authenticated by any other scheme fails
                    // this policy.
                    policy.RequireAssertion(context => context.User.Identity.AuthenticationType == AuthenticationScheme);
                });
            });
        }
    }
}
