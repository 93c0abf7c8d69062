using System.Collections.Generic;
using System.Linq;
using inPoint.Core.AdminAPI.Shared;
using Microsoft.OpenApi.Models;
using Swashbuckle.AspNetCore.SwaggerGen;

namespace cyroRel.Core.API.Swagger
{
    /// <summary>
    /// Admin API operations ([AdminApiAuthorize]) accept only bearer tokens of the admin scheme, so
    /// their security requirement names the "Bearer" (OAuth2) definition alone.
    /// </summary>
    public class AdminApiSecurityFilter : IOperationFilter
    {
        public void Apply(OpenApiOperation operation, OperationFilterContext context)
        {
            if (operation == null || context?.MethodInfo == null)
                return;

            // The attribute may sit on the method or on its class.
            bool isAdmin = context.MethodInfo.GetCustomAttributes(true).OfType<AdminApiAuthorizeAttribute>().Any()
                || (context.MethodInfo.DeclaringType?.GetCustomAttributes(true).OfType<AdminApiAuthorizeAttribute>().Any() ?? false);
            if (!isAdmin)
                return;

            // Assignment replaces whatever security an earlier filter set on the operation.
            operation.Security = new List<OpenApiSecurityRequirement>
            {
                new OpenApiSecurityRequirement
                {
                    {
                        // The reference is resolved by id, so it must equal the name the security
                        // definition was added under.
                        new OpenApiSecurityScheme { Reference = new OpenApiReference { Type = ReferenceType.SecurityScheme, Id = "Bearer" } },
                        new List<string> { "CoreApi" }
                    }
                }
            };
        }
    }
}
