using inPoint.Core.Shared;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using static inPoint.Core.Shared.Schemes;


namespace inPoint.Core.API.Shared
{
    public static class ApiAuthExtension
    {
        /// <summary>
        /// ApiAuthorizeAttribute refers to this policy by name, so renaming it here has to match
        /// the AddPolicy call below.
        /// </summary>
        public const string PolicyName = "ApiAuthenticated";

        /// <summary>
        /// Add authentication using AD (User login), API-Key in DB (Non-user login) and various other default authentication method to achieve authentication of both user login and API-Key login.
        /// This works for controllers having there default authentication classes atrributed either here or at the controller level using the atrribute [Authorize]. All Controllers are atributed with [ApiAuthorize] to support both API-Key authentication and AD Authentication.
        /// Controller actions that need to use either OR can be atrributed by [AuthorizeAny("Winodws", "CoreSchemeName"]. For both then the atrribute [AuthorizeAll("Winodws", "CoreSchemeName"]. "Windows" for AD, "CoreSchemeName" for API-Key
        /// Using the atrribute [AllowAnonymous] allows anonymous access.
        /// </summary>
        /// <param name="services"></param>
        public static void AddApiAuth(this IServiceCollection services, ILogger logger)
        {
            // Set AD as default
            services.AddAuthentication(Microsoft.AspNetCore.Server.HttpSys.HttpSysDefaults.AuthenticationScheme);

            // Register API-Key as a secondary authentication scheme
            services.AddAuthentication().AddScheme<AuthenticationSchemeOptions, BasicAuthenticationHandler>(CoreSchemeName, null);
            // Registering another handler does not move the default scheme, because these
            // AddAuthentication calls name no scheme and so leave the AD default in place;
            // only the HTTP.sys scheme is also listed in the policy below.
            services.AddAuthentication().AddScheme<AuthenticationSchemeOptions, ApiKeyAuthenticationHandler>(CoreKeySchemeName, null);
            services.AddApiTokenAuth(logger, true);

            // Create the authentication policy that Authentication Handler or Policy Handler will use when authenticating
            services.AddAuthorization(options =>
            {
                // Every scheme listed here is attempted when the policy runs, and their identities
                // are combined on the request user, so one successful scheme is enough to reach
                // the requirement check.
                options.AddPolicy(PolicyName, policy =>
                {
                    // Set the authentication schemes we want to use to check the header for when authenticating
                    policy.AddAuthenticationSchemes(Microsoft.AspNetCore.Server.HttpSys.HttpSysDefaults.AuthenticationScheme, CoreSchemeName, CoreKeySchemeName, Microsoft.AspNetCore.Authentication.JwtBearer.JwtBearerDefaults.AuthenticationScheme);

                    // Asign the middleware for authenticating.
                    policy.AddRequirements(new ApiAuthRequirement(logger));
                });
            });
        }
    }

    /// <summary>
    /// Puts the shared policy on a controller or action without repeating the policy name at each
    /// use.
    /// </summary>
    public class ApiAuthorizeAttribute : AuthorizeAttribute
    {
        public ApiAuthorizeAttribute() : base(ApiAuthExtension.PolicyName)
        {

        }
    }
}
