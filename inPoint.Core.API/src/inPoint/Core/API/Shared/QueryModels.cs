/*
 * Options bound from the request by DataQueryParameterBinding, with paging options adding a page
 * size and page number.
 */
using Microsoft.AspNetCore.Mvc;

namespace inPoint.Core.API.Shared {
    [ModelBinder(BinderType = typeof(DataQueryParameterBinding))]
    public class DataQueryOptions {
        public bool? Summary { get; set; }
    }

    [ModelBinder(BinderType = typeof(DataQueryParameterBinding))]
    public class DataQueryPagingOptions : DataQueryOptions {
        public int? PageSize { get; set; }

        public int? PageNum { get; set; }
    }

    public static class DataQueryOptionsExtensions {
        /// <summary>
        /// This is true only when Summary is explicitly false. Null options or an unset Summary
        /// give false.
        /// </summary>
        public static bool IncludeAdditionalFields(this DataQueryOptions self) => self == null ? false : self.Summary == false;
    }

}
