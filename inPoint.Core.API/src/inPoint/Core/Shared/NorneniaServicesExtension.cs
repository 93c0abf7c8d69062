/*
 * Registers per-request services that turn the signed-in caller into an IPrincipalInfo and build
 * the NorneniaWCF and UnifyWcf clients on top of it, so all three share one user per request
 * scope. GetPrincipalInfo picks the user name from the principal's identities: a Windows identity
 * wins, then a JWT bearer identity maps to the configured core API user, then an API key identity
 * maps to the configured admin user, and otherwise the primary identity's own name is used. The
 * optional user module manager is fetched once at registration time and registered as a singleton.
 */
using inPoint.Core.Config;
using log4net;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Nornenia.API;
using Nornenia.Unify.WCF;
using Nornenia.WCF;
using System;
using System.Linq;
using System.Security.Claims;
using workplace.server.usermodule;
using inPoint.Utils;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace inPoint.Core.Shared
{
    public static class NorneniaServicesExtension
    {
        public static void AddNorneniaServices(this IServiceCollection services, bool initializeUserModule)
        {
            // Runs once per scope and must be resolved inside a request, because HttpContext is
            // dereferenced without a null check; an unauthenticated caller makes it return null,
            // which NorneniaWCF then receives.
            services.AddScoped(_ =>
                {
                    var authConfig = _.GetRequiredService<IOptions<AuthenticationConfig>>();
                    var log = _.GetRequiredService<ILoggerFactory>().CreateLogger(nameof(IPrincipalInfo));
                    var principal = _.GetRequiredService<IHttpContextAccessor>().HttpContext.User;
                    return principal.GetPrincipalInfo(log, authConfig.Value);
                });

            // Resolves IPrincipalInfo from the same scope, so each request's client is tied to
            // that request's user.
            services.AddScoped<INorneniaWCF>(_ => new NorneniaWCF(_.GetRequiredService<IPrincipalInfo>()));

            services.AddScoped<IUnifyWcf>(_ =>
            {
                var generalConfig = _.GetRequiredService<IOptions<GeneralConfig>>();
                // The cast only succeeds while the registered INorneniaWCF is a NorneniaWCF. If another
                // implementation is registered, the constructor receives null.
                return new UnifyWcf(_.GetRequiredService<INorneniaWCF>() as NorneniaWCF)
                {
                    WebConfig = generalConfig.Value.configFile
                };
            });

            // Runs during registration rather than at resolution, so a missing manager stops
            // startup instead of failing a later request.
            if (initializeUserModule)
            {
                var manager = UserModule.instance().manager();
                if (manager == null)
                {
                    throw new ApplicationException($"Parsing usermodule manager from web configuration failed");
                }

                services.AddSingleton(manager);
            }
        }

        public static IPrincipalInfo GetPrincipalInfo(
            this ClaimsPrincipal principal,
            ILogger logger,
            AuthenticationConfig authConfig)
        {
            // A null principal or an unauthenticated primary identity yields null rather than
            // throwing.
            if (principal?.Identity.IsAuthenticated != true)
            {
                return null;
            }

            // log identities aside from the default windows auth one (if any)
            var identities = principal.Identities.Where(i => i.AuthenticationType != AuthenticationTypes.WindowsAuth).ToArray();
            // Only a warning: for example, a JWT bearer and an API key identity on one principal
            // both count here, and the method still continues.
            if (identities.Length > 1)
            {
                logger.WithWarning("Multiple identities detected in principal:\r\n{identities}\r\n{currentIdentity}")
                    .Args(identities
                        .Select(ci => ci.AuthenticationType + "/" + ci.Name)
                        .JoinNotNull("\r\n"), principal.Identity.Name)
                    .Log();
            }

            // Takes precedence over every other identity, even when the Windows identity is not
            // the principal's primary one.
            var currIdentity = principal.Identities.FirstOrDefault(ci => ci.AuthenticationType == AuthenticationTypes.WindowsAuth);
            string userName;
            if (currIdentity != null)
            {
                userName = currIdentity.Name;
                logger.WithInformation("Principal converted from:\r\n{winAuth}\r\n{user}")
                    .Args(principal.Identity.Name, userName)
                    .Log();
            }
            else
            {
                // With a JWT bearer identity present, the result is CoreApiUserName whatever the
                // token's own subject is. A null authConfig makes both helpers return null, so the
                // primary identity's name is used.
                userName = TryResolveFromJwtToken(principal, authConfig)
                           ?? TryResolveFromApiKey(principal, authConfig)
                           ?? principal.Identity.Name;
            }

            // Also reached when the chosen configured name is empty, which surfaces as an
            // exception while resolving IPrincipalInfo.
            if (string.IsNullOrEmpty(userName))
            {
                throw new ArgumentException("Invalid User Name!");
            }

            return Manager.GetUserByName(userName);
        }

        static string TryResolveFromJwtToken(ClaimsPrincipal principal, AuthenticationConfig authConfig)
        {
            var identity = principal.Identities.FirstOrDefault(ci => ci.AuthenticationType == AuthenticationTypes.JwtBearer);
            return identity != null ? authConfig?.CoreApiUserName : null;
        }
        static string TryResolveFromApiKey(ClaimsPrincipal principal, AuthenticationConfig authConfig)
        {
            var identity = principal.Identities.FirstOrDefault(ci => ci.AuthenticationType == AuthenticationTypes.ApiKey);
            return identity != null ? authConfig?.AdminApiUserName : null;
        }
    }
}
