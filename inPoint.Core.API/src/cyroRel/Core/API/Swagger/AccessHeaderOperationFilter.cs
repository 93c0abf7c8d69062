using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Authorization;
using Microsoft.OpenApi.Models;
using Swashbuckle.AspNetCore.SwaggerGen;

namespace cyroRel.Core.API.Swagger
{
    /// <summary>
    /// Marks in the swagger document which operations need an authorization header: operations
    /// allowed anonymously ([AllowAnonymous]) get no security requirement, the others list the
    /// 401 and 403 answers.
    /// </summary>
    public class AccessHeaderOperationFilter : IOperationFilter
    {
        public void Apply(OpenApiOperation operation, OperationFilterContext context)
        {
            if (operation == null || context?.MethodInfo == null)
                return;

            // Attributes on the method and on its class are merged.
            var attributes = context.MethodInfo.GetCustomAttributes(true)
                .Union(context.MethodInfo.DeclaringType?.GetCustomAttributes(true) ?? new object[0])
                .ToList();

            // Anonymous access is checked first, so it wins over any authorize attribute.
            if (attributes.OfType<IAllowAnonymous>().Any())
            {
                // An empty security list on an operation overrides any document-wide requirement.
                operation.Security = new List<OpenApiSecurityRequirement>();
                return;
            }

            // Operations with neither attribute are left as they are.
            if (!attributes.OfType<IAuthorizeData>().Any())
                return;

            if (operation.Responses == null)
                operation.Responses = new OpenApiResponses();
            // Existing 401 and 403 entries keep their descriptions.
            if (!operation.Responses.ContainsKey("401"))
                operation.Responses.Add("401", new OpenApiResponse { Description = "Unauthorized" });
            if (!operation.Responses.ContainsKey("403"))
                operation.Responses.Add("403", new OpenApiResponse { Description = "Forbidden" });
        }
    }
}
