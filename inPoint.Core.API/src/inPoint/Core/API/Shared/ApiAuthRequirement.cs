/*
 * Authorizes a request only when the current principal has an authenticated Windows or claims
 * identity, and leaves authentication itself to earlier middleware. The class is both the
 * requirement and its handler, so HandleRequirementAsync is passed this same type as the
 * requirement it marks as succeeded.
 */
using System.Security.Claims;
using System.Security.Principal;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace inPoint.Core.API.Shared
{
    public class ApiAuthRequirement : AuthorizationHandler<ApiAuthRequirement>, IAuthorizationRequirement
    {
        private readonly ILogger _logger;

        public ApiAuthRequirement(ILogger logger)
        {
            _logger = logger;
        }

        //Authentication has taken place in middle-ware, just set success or fail in context
        protected override async Task HandleRequirementAsync(AuthorizationHandlerContext context,
            ApiAuthRequirement requirement)
        {
            if ((context.User.Identity is WindowsIdentity || context.User.Identity is ClaimsIdentity) &&
                context.User.Identity.IsAuthenticated)
            {
                _logger.LogDebug("Authentication successful for user {auth}, type: {typ}",
                    context.User.Identity.Name, context.User.Identity.AuthenticationType);
                context.Succeed(requirement);
            }
            else
            {
                // Fail marks the whole authorization as failed, so no other handler for this
                // requirement can make it succeed.
                context.Fail();
            }
        }
    }
}
