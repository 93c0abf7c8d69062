/*
 * Before each MVC action runs, pushes the caller's identity onto Serilog's LogContext so that log
 * events written later in the request carry it. Authenticated users are logged by name, and an
 * impersonator name is added when one is present. Unauthenticated requests are tagged as
 * anonymous. Nothing happens after the action.
 */
using System.Linq;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.Filters;
using Serilog.Context;

namespace inPoint.Core.Shared
{
    /// <summary>
    ///     Log enricher filter
    /// </summary>
    public class LogEnricherFilter : IActionFilter
    {
        /// <summary>
        ///     Log enricher
        /// </summary>
        /// <param name="httpContextAccessor"></param>
        public LogEnricherFilter(IHttpContextAccessor httpContextAccessor)
        {
        }

        /// <summary>
        ///     OnActionExecuting
        /// </summary>
        /// <param name="context">Provided action execution context</param>
        public void OnActionExecuting(ActionExecutingContext context)
        {
            if (context.HttpContext.User.Identity.IsAuthenticated)
            {
                LogContext.PushProperty("User", context.HttpContext.User.Identity.Name);
                // Exactly two identities are treated as user plus impersonation. The one whose
                // authentication type matches ImpersonationIdentity's constant supplies the name,
                // or an empty string if no identity matches.
                if (context.HttpContext.User.Identities.Count() == 2)
                {
                    var impersonator = context.HttpContext.User.Identities
                        .FirstOrDefault(x => x.AuthenticationType == ImpersonationIdentity.AuthenticationType);
                    LogContext.PushProperty("Impersonator", impersonator != null ? impersonator.Name : "");
                }
            }
            else
            {
                // Anonymous requests get no Impersonator property, even if the impersonation
                // header was sent.
                LogContext.PushProperty("User", "Anonymous");
            }
        }

        /// <summary>
        ///     OnActionExecuted
        /// </summary>
        /// <param name="context">Provided action execution context</param>
        public void OnActionExecuted(ActionExecutedContext context)
        {
        }
    }
}
