/*
 * Appends an optional string header parameter, named by RequestContext.ImpersonateHeaderName, to
 * each non-null operation passed in. It creates the parameter list first when the list is null.
 */
using Microsoft.OpenApi.Models;
using Swashbuckle.AspNetCore.SwaggerGen;
using System.Collections.Generic;
using inPoint.Core.SDK.Common.Model;

namespace inPoint.Core.API.Swagger
{
	/// <summary>
	/// Swagger document filter for impersonation parameters
	/// </summary>
	public class ImpersonationOperationFilter : IOperationFilter
	{
		public void Apply(OpenApiOperation operation, OperationFilterContext context)
		{
			if (operation == null)
			{
				return;
			}

			if (operation.Parameters == null)
			{
				operation.Parameters = new List<OpenApiParameter>();
			}

			// Nothing checks for an existing parameter of the same name, so each call adds another
			// entry.
			operation.Parameters.Add(
				new OpenApiParameter
				{
					Name = RequestContext.ImpersonateHeaderName,
					In = ParameterLocation.Header,
					Description = "Пользователь для которого нужно выполнить операцию",
					Required = false,
					Schema = new OpenApiSchema()
					{
						Type = "string"
					}
				}
			);
		}
	}
}
