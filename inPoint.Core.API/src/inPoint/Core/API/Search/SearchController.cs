/*
 * Serves search over HTTP: a GET full-text search with a chosen scope, a POST search with a bound
 * query object, GET and POST searches that run a stored search form by id, and a listing of the
 * available forms. Each search path builds a query or form parameters, runs it through the
 * injected IUnifyWcf service, and hands the SearchResult to GetSearchResult, which shapes the
 * response from the Accept header. The full-text and form paths default to page 0 and page size
 * 100. The POST query path keeps the body's paging unless the query string supplies it.
 */
using inPoint.Core.API.Shared;
using inPoint.Core.API.Shared.DTOConverter;
using inPoint.Core.SDK;
using inPoint.Core.SDK.ApiErrors;
using inPoint.Core.SDK.Shared;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using Nornenia.API;
using Nornenia.Unify.Common;
using Nornenia.Unify.Common.Search;
using Nornenia.WCF;
using Nornenia.Unify.WCF;
using inPoint.Core.API.Services.SearchQueryBinder;

namespace inPoint.Core.API.Search
{
    [ApiAuthorize]
    [Route("api/v{version:apiVersion}/search")]
    [Produces("application/json", "application/json+hateoas")]
    [ApiController]
    public class SearchController : Controller
    {
        private readonly ILogger _logger;
        private readonly INorneniaWCF _norneniaWCF;
        private readonly IPrincipalInfo _currentUser;
        private readonly IUnifyWcf _unifyWCF;
        /// <summary>
        /// Every DTO conversion receives this builder together with the request's Url helper, so it
        /// is used in both the GeoJSON and the item-list responses.
        /// </summary>
        private readonly IHateoasBuilder _hateoasBuilder;

        public SearchController(
            ILogger<SearchController> logger,
            IPrincipalInfo currentUser,
            INorneniaWCF norneniaWCF,
            IUnifyWcf unifyWCF,
            HateoasBuilderV1 hateoasBuilder)
        {
            _logger = logger;
            _currentUser = currentUser;
            _norneniaWCF = norneniaWCF;
            _unifyWCF = unifyWCF;
            // Only the HATEOAS builder is guarded. A null builder fails here at construction
            // instead of at the first conversion that needs it; the other dependencies are stored
            // as given.
            _hateoasBuilder = hateoasBuilder ?? throw new ArgumentNullException(nameof(hateoasBuilder));
        }

        /// <summary>
        /// Returns result of a simple full text free search
        /// </summary>
        [ProducesResponseType(typeof(IDictionary<string, object>), 200)]
        [ProducesResponseType(typeof(ApiError), 400)]
        [ProducesResponseType(typeof(ApiError), 401)]
        [ProducesResponseType(typeof(ApiError), 403)]
        [ProducesResponseType(typeof(ApiError), 500)]
        [HttpGet(Name = "GetByFulltext")]
        public IActionResult GetByFulltext(DataQueryPagingOptions dataQueryOptions, [FromHeader(Name = "Accept")] string accept
                , [FromQuery] string searchText = "*", [FromQuery] SearchScope scope = SearchScope.EntireSystem, [FromQuery] HierarchySiteType siteType = HierarchySiteType.Unknown, [FromQuery][ItemUriValidation(ItemUriRequiredAttribute.RequiredMode.Folder)] string itemUri = null)
        {
            _logger.LogInformation(LoggingEvents.LIST_ITEMS, "GetByFulltext called with parameter: {0} - {1} - {2} - {3}", scope, searchText, siteType, itemUri);
            // Missing paging values fall back to page 0 and size 100, so a request with no paging
            // parameters gets the first 100 hits. Scope is copied from the request here, but the
            // default branch below can still overwrite it.
            SearchQuery search = new SearchQuery { Scope = scope, Page = dataQueryOptions.PageNum ?? 0, PageSize = dataQueryOptions.PageSize ?? 100 };

            // When the query string has no searchText, the parameter default "*" is sent.
            search.SearchText = searchText;

            // setup scope
            switch (scope)
            {
                // This scope needs a concrete site type. Unknown, which is also the parameter
                // default, is rejected with a 400, so omitting siteType here always fails.
                case SearchScope.SameTypeInSite:
                    search.SiteType = siteType;
                    if (siteType == HierarchySiteType.Unknown)
                    {
                        throw new ApiException(LoggingEvents.INVALID_LOGIC, StatusCodes.Status400BadRequest, $"For given {SearchScope.SameTypeInSite} scope search must include valid {nameof(HierarchySiteType)} value, no other values are currently supported <{scope}>[<{siteType}>].");
                    }
                    break;

                // A folder search needs itemUri. The validation attribute on the parameter checks
                // its form, and this check rejects it with a 400 when it is absent or empty.
                case SearchScope.CurrentFolder:
                    if (string.IsNullOrEmpty(itemUri))
                    {
                        throw new ApiException(LoggingEvents.INVALID_LOGIC, StatusCodes.Status400BadRequest, $"For given <{SearchScope.CurrentFolder}> scope url should be set but it is missing <{scope}>[<{itemUri.ToStringEx()}>].");
                    }
                    search.CurrentItemUri = itemUri;
                    break;

                // Any other scope is forced to EntireSystem, and siteType and itemUri are then
                // ignored. For example, scope=EntireSystem with an itemUri set searches
                // everything.
                default:
                    search.Scope = SearchScope.EntireSystem;
                    break;
            }

            // The service call is synchronous, and its result goes through the same response
            // shaping as the other search endpoints.
            SearchResult res = _unifyWCF.SearchFreeText(search);    // performe search

            return GetSearchResult(dataQueryOptions, accept, res);
        }

        /// <summary>
        /// Returns result of a complex free search based on supplied search parameters
        /// </summary>  
        [ProducesResponseType(typeof(IDictionary<string, object>), 200)]
        [ProducesResponseType(typeof(IList<IDictionary<string, object>>), 200)]
        [ProducesResponseType(typeof(ApiError), 400)]
        [ProducesResponseType(typeof(ApiError), 401)]
        [ProducesResponseType(typeof(ApiError), 403)]
        [ProducesResponseType(typeof(ApiError), 500)]
        [Produces("application/json", "application/json+hateoas", "text/csv", "application/xml", "application/x-yaml", "text/yaml", "application/geo+json", "application/geo+json+hateoas")]
        [HttpPost(Name = "GetBySearchQuery")]
        public IActionResult GetBySearchQuery(DataQueryPagingOptions dataQueryOptions, [FromBody][ModelBinder(typeof(SearchQueryModelBinder))] SearchQuery query, [FromHeader(Name = "Accept")] string accept)
        {
            // Query-string paging overrides the values in the bound body only when it is present.
            // With only pageSize=20 in the URL, the body's Page is kept and PageSize becomes 20.
            if (dataQueryOptions.PageNum.HasValue)
                query.Page = dataQueryOptions.PageNum.Value;
            if (dataQueryOptions.PageSize.HasValue)
                query.PageSize = dataQueryOptions.PageSize.Value;

            SearchResult res = _unifyWCF.SearchFreeText(query);    // performe search

            return GetSearchResult(dataQueryOptions, accept, res);
        }
        
        /// <summary>
        /// Runs a stored form with no parameters by passing null as the parameter dictionary to
        /// Form, so the service applies the form alone.
        /// </summary>
        [ProducesResponseType(typeof(List<SearchFormDTO>), 200)]
        [ProducesResponseType(typeof(ApiError), 400)]
        [ProducesResponseType(typeof(ApiError), 401)]
        [ProducesResponseType(typeof(ApiError), 403)]
        [ProducesResponseType(typeof(ApiError), 500)]
        [Produces("application/json", "application/json+hateoas", "text/csv", "application/xml", "application/x-yaml", "text/yaml")]
        [HttpGet("forms/{id}", Name = "Search")]
        public IActionResult Search([Required][FromRoute(Name = "id")] int searchFormId, DataQueryPagingOptions dataQueryOptions, [FromHeader(Name = "Accept")] string accept
        )
        {
            _logger.LogInformation(LoggingEvents.LIST_ITEMS, "Search called with searchFormId: {0}", searchFormId);
            return Form(searchFormId, accept, dataQueryOptions, null);
        }

        [ProducesResponseType(typeof(List<SearchFormDTO>), 200)]
        [ProducesResponseType(typeof(ApiError), 400)]
        [ProducesResponseType(typeof(ApiError), 401)]
        [ProducesResponseType(typeof(ApiError), 403)]
        [ProducesResponseType(typeof(ApiError), 500)]
        [Produces("application/json", "application/json+hateoas", "text/csv", "application/xml", "application/x-yaml", "text/yaml")]
        [HttpPost("forms/{id}", Name = "SearchParam")]
        public IActionResult SearchParam([Required][FromRoute(Name = "id")] int searchFormId, DataQueryPagingOptions dataQueryOptions, [FromHeader(Name = "Accept")] string accept
            , [FromBody] Dictionary<string, object> searchParam
        )
        {
            // The posted dictionary is passed through unchanged as the form's parameters. The log
            // line renders it with ToStringEx.
            _logger.LogInformation(LoggingEvents.LIST_ITEMS, "SearchParam called with searchFormId: {0} - {1}", searchFormId, searchParam.ToStringEx());
            return Form(searchFormId, accept, dataQueryOptions, searchParam);
        }

        [ProducesResponseType(typeof(List<SearchFormDTO>), 200)]
        [ProducesResponseType(typeof(ApiError), 400)]
        [ProducesResponseType(typeof(ApiError), 401)]
        [ProducesResponseType(typeof(ApiError), 403)]
        [ProducesResponseType(typeof(ApiError), 500)]
        [Produces("application/json", "application/json+hateoas", "text/csv", "application/xml", "application/x-yaml", "text/yaml")]
        [HttpGet("forms", Name = "GetForms")]
        public async Task<List<SearchFormDTO>> GetForms([FromHeader(Name = "Accept")] string accept) 
        {
            _logger.LogInformation(LoggingEvents.LIST_ITEMS, "GetForms called");
            // This endpoint does not use the Accept header. The list is returned directly, so the
            // framework's output formatting decides the response type.
            List<SearchFormInfo> searchForms = _unifyWCF.ListSearchFormInfos(removeFormInfo: false);
            // The service call and the mapping have already finished before the await, and
            // Task.FromResult only wraps the finished list. Each SearchFormInfo is mapped through
            // ToDTOExtensions.ToDTO.
            return await Task.FromResult(searchForms.Select(ToDTOExtensions.ToDTO).ToList());
        }

        #region Helper methods
        /// <summary>
        /// Perform forms search and builds backend DTOs
        /// </summary>
        private IActionResult Form(int searchFormId, string accept, DataQueryPagingOptions dataQueryOptions, Dictionary<string, object> searchParam)
        {
            // setup paging
            int pageSize = dataQueryOptions.PageSize ?? 100;
            // Uses the same paging defaults as GetByFulltext, page 0 and size 100, so both GET
            // endpoints page alike when the parameters are missing.
            int page = dataQueryOptions.PageNum ?? 0;
            // searchParam is null for the GET form endpoint and the posted dictionary for the POST
            // one.
            SearchResult res = _unifyWCF.SearchFreeTextForm(searchFormId, searchParam, page, pageSize);
            return GetSearchResult(dataQueryOptions, accept, res);
        }
        /// <summary>
        /// Builds backend related HATEOAS based DTOs depending on mime type
        /// </summary>
        private IActionResult GetSearchResult(DataQueryOptions dataQueryOptions, string accept, SearchResult res)
        {
            // Picks GeoJSON by prefix, so both "application/geo+json" and
            // "application/geo+json+hateoas" land here. A missing Accept header leaves accept null,
            // which is treated as empty.
            accept = accept ?? string.Empty;
            if (accept.StartsWith("application/geo+json", StringComparison.OrdinalIgnoreCase))
            {
                // In the GeoJSON branch the whole result is converted in one call, and the hateoas
                // suffix check decides whether links are built.
                return Ok(res.ToGeoJsonDTO(Url, Hateoas.HasHateoasSuffix(accept), _hateoasBuilder));
            }
            else
            {
                // Otherwise each item is converted separately with the same suffix check. The
                // array is materialized before the anonymous wrapper is created.
                var itemDTOs = res.Items.Select(_ => _.ToDTO(Url, Hateoas.HasHateoasSuffix(accept), _hateoasBuilder)).ToArray();
                // The response carries the service's TotalCount next to the current page of items,
                // so clients can compute the page count. For example, TotalCount 250 with page
                // size 100 gives three pages.
                return Ok(new { res.TotalCount, items = itemDTOs });
            }
        }
        #endregion
    }
}
