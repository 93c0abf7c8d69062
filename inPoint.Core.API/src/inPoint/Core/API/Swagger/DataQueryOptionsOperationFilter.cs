/*
 * Rewrites an operation's documented parameters when its action takes a DataQueryOptions or
 * DataQueryPagingOptions argument. It finds that argument by CLR type, locates the OpenAPI
 * parameter with the same name and removes it. It then appends the $summary query parameter, plus
 * $pagesize and $pagenum for the paging type.
 */
using inPoint.Core.API.Shared;
using Microsoft.OpenApi.Models;
using Swashbuckle.AspNetCore.SwaggerGen;
using System.Linq;

namespace inPoint.Core.API.Swagger
{
	/// <summary>
	/// Swagger document filter for advanced data query options
	/// </summary>
	public class DataQueryOptionsOperationFilter : IOperationFilter
	{
		/// <summary>
		/// These are the query-string names, including the leading "$".
		/// </summary>
		public const string SummaryParameterName = "$summary";
		public const string PageSizeParameterName = "$pagesize";
		public const string PageNumParameterName = "$pagenum";

		/// <summary>
		/// The parameter objects are static, so the same instance is added to every operation this
		/// filter touches. Changing one changes all of them.
		/// </summary>
		public static readonly OpenApiParameter SummaryParameter =
			new OpenApiParameter
			{
				Description = "Формат возвращаемой информации short|full|{list of property names}",
				Name = SummaryParameterName,
				Schema = new OpenApiSchema
				{
					Type = "string"
				},
				In = ParameterLocation.Query
			};

		public static readonly OpenApiParameter PageSizeParameter =
			new OpenApiParameter
			{
				Description = "Количество позиций на страницу",
				Name = PageSizeParameterName,
				Schema = new OpenApiSchema
				{
					Type = "integer"
				},
				In = ParameterLocation.Query
			};

		public static readonly OpenApiParameter PageNumParameter =
			new OpenApiParameter
			{
				Description = "Номер страницы (начиная с 1)",
				Name = PageNumParameterName,
				Schema = new OpenApiSchema
				{
					Type = "integer"
				},
				In = ParameterLocation.Query
			};

		public void Apply(OpenApiOperation operation, OperationFilterContext context)
		{
			// Without parameters there is nothing to replace, so the filter stops early.
			if (operation == null || context == null || operation.Parameters == null || operation.Parameters.Count == 0)
			{
				return;
			}

			var parameters = operation.Parameters;

			// Only the first argument of either type is handled. Any further one is left in the
			// document untouched.
			var dataQueryOptionsParameterDesc = context.ApiDescription.ActionDescriptor.Parameters.
					FirstOrDefault(cp => cp.ParameterType == typeof(DataQueryOptions) || cp.ParameterType == typeof(DataQueryPagingOptions));

			if (dataQueryOptionsParameterDesc != null)
			{
				// The match is by name, so an action argument named "options" pairs with the
				// OpenAPI parameter "options".
				var dataQueryOptionsOpenApiParam =
					parameters.FirstOrDefault(p => p.Name == dataQueryOptionsParameterDesc.Name);

				//Если есть атрибут IgnoreParameters не первым параметром - то параметр $options не генерируется. Обрабатываем положительный вариант.
				if (dataQueryOptionsOpenApiParam == null)
				{
					return;
				}

				// The parameter is removed first so the options object no longer appears beside
				// the flattened query parameters.
				parameters.Remove(dataQueryOptionsOpenApiParam);

				parameters.Add(SummaryParameter);

				// A DataQueryOptions argument yields only $summary. The paging type also appends
				// $pagesize, then $pagenum, at the end of the list.
				if (dataQueryOptionsParameterDesc.ParameterType == typeof(DataQueryPagingOptions))
				{
					parameters.Add(PageSizeParameter);
					parameters.Add(PageNumParameter);
				}
			}
		}
	}
}
