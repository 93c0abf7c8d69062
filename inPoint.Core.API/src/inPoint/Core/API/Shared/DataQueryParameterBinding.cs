/*
 * Binds prefixed query-string parameters into a DataQueryOptions or DataQueryPagingOptions action
 * parameter. BindModelAsync finds the action parameter whose name matches the field being bound.
 * Only when that parameter is declared as one of these two types does it collect the query keys
 * that start with ApiHelper.ParamPrefix and fill a new options object from them. For paging
 * options, the common summary flag is applied first and then page size and page number. For any
 * other type, the binding result is left untouched.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.ModelBinding;

namespace inPoint.Core.API.Shared
{
	/// <summary>
	/// Custom model binding for DataQuery parameter
	/// </summary>
	public class DataQueryParameterBinding : IModelBinder
	{
		public Task BindModelAsync(ModelBindingContext bindingContext)
		{
			if (bindingContext == null)
			{
				throw new ArgumentNullException(nameof(bindingContext));
			}

			var request = bindingContext.HttpContext.Request;

			if (request == null)
			{
				throw new ArgumentException($"{nameof(request)} is null");
			}

			var actionDescriptor = bindingContext.ActionContext.ActionDescriptor;
			if (actionDescriptor == null)
			{
				throw new ArgumentException($"{nameof(actionDescriptor)} is null");
			}

			// FirstOrDefault yields null when no parameter has this name. The null-conditional
			// then gives a null type, which IsParameterTypeSupported rejects, so binding is
			// skipped instead of throwing.
			var parameter = actionDescriptor.Parameters.Where(p => p.Name == bindingContext.FieldName).FirstOrDefault();
			var parameterType = parameter?.ParameterType;
			if (IsParameterTypeSupported(parameterType))
			{
				var prefixed = GetPrefixedParameters(request.Query);

				var dataQueryOptions = CreateDataQueryOptions(prefixed, parameterType);

				// Result is only assigned on the supported path, so for other parameter types it
				// stays as it was on entry.
				bindingContext.Result = ModelBindingResult.Success(dataQueryOptions);
			}

			return Task.CompletedTask;
		}

		private bool IsParameterTypeSupported(Type parameterType)
		{
			if (parameterType == null)
			{
				return false;
			}

			return parameterType == typeof(DataQueryOptions) || parameterType == typeof(DataQueryPagingOptions);
		}

		private IDictionary<string, string> GetPrefixedParameters(IQueryCollection query)
		{
			var prefixed = new Dictionary<string, string>();
			foreach (var one in query)
			{
				// The prefix match is ordinal and case-sensitive, even though the keys are
				// lowercased later for the switch.
				if (one.Key.StartsWith(ApiHelper.ParamPrefix, StringComparison.Ordinal))
				{
					// The value is converted from StringValues, so a key repeated in the query
					// (?k=1&k=2) arrives as "1,2", which the numeric conversions below cannot
					// parse.
					prefixed.Add(one.Key, one.Value);
				}
			}

			return prefixed;
		}

		private DataQueryOptions CreateDataQueryOptions(IDictionary<string, string> prefixed, Type parameterType)
		{
			if (parameterType == typeof(DataQueryOptions))
			{
				var dataQueryOptions = new DataQueryOptions();
				AddDataQueryOptionsParams(prefixed, dataQueryOptions);
				return dataQueryOptions;
			}

			if (parameterType == typeof(DataQueryPagingOptions))
			{
				var dataQueryPagingOptions = new DataQueryPagingOptions();
				AddDataQueryPagingOptionsParams(prefixed, dataQueryPagingOptions);
				return dataQueryPagingOptions;
			}

			return null;
		}

		private static void AddDataQueryOptionsParams(IDictionary<string, string> prefixed, DataQueryOptions dataQueryOptions)
		{
			// Common parameters
			foreach (var one in prefixed)
			{
				// The whole key, prefix included, is lowercased and compared to the
				// ApiHelper.Param constants, so a key matches only when its lowercased form equals
				// a constant exactly.
				switch (one.Key.ToLowerInvariant())
				{
					case ApiHelper.Param.Summary:
						// Convert.ToBoolean accepts "true" or "false" in any letter case and
						// throws FormatException for anything else, such as "1"; nothing here
						// catches it.
						dataQueryOptions.Summary = Convert.ToBoolean(one.Value);
						break;
				}
			}
		}

		private void AddDataQueryPagingOptionsParams(IDictionary<string, string> prefixed, DataQueryPagingOptions dataQueryPagingOptions)
		{
			// The paging object is passed as a DataQueryOptions, which it must derive from, so the
			// summary flag is set the same way for both types.
			AddDataQueryOptionsParams(prefixed, dataQueryPagingOptions);

			// Paging
			foreach (var one in prefixed)
			{
				switch (one.Key.ToLowerInvariant())
				{
					case ApiHelper.Param.PageSize:
						// Convert.ToInt32 throws FormatException for non-numeric text and
						// OverflowException beyond the Int32 range. Zero and negative values are
						// accepted unchanged.
						dataQueryPagingOptions.PageSize = Convert.ToInt32(one.Value);
						break;
					case ApiHelper.Param.PageNum:
						dataQueryPagingOptions.PageNum = Convert.ToInt32(one.Value);
						break;
				}
			}
		}
	}
}
