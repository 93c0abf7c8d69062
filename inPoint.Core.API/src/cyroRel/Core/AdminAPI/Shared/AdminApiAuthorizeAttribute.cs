/*
 * Marks controllers as requiring the admin API policy that AdminApiAuthExtension registers.
 */
using Microsoft.AspNetCore.Authorization;

namespace inPoint.Core.AdminAPI.Shared
{
    public class AdminApiAuthorizeAttribute : AuthorizeAttribute
    {
        public AdminApiAuthorizeAttribute() : base(AdminApiAuthExtension.PolicyName) { }
    }
}
