using inPoint.Core.API.Shared;
using inPoint.Core.API.Shared.DTOConverter;
using inPoint.Core.SDK.ApiErrors;
using inPoint.Core.SDK.Shared;
using inPoint.Utils;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.JsonPatch;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using inPoint.Common;
using Nornenia.Unify.Common;
using Nornenia.Unify.CommonItemURI;
using Nornenia.Unify.UnifyApi;
using ItemURI = Nornenia.API.ItemURI;

namespace inPoint.Core.API.Folders
{
    [Route("api/v{version:apiVersion}/folders")]
    [Produces("application/json", "application/json+hateoas")]
    [ApiAuthorize]
    [ApiController]
    public class FoldersController : Controller
    {
        private readonly Microsoft.Extensions.Logging.ILogger logger;
        private readonly IDTOConverter_Element dtoConvert;
        private readonly Nornenia.API.IPrincipalInfo currentUser;
        private readonly Nornenia.WCF.INorneniaWCF norneniaWCF;
        private readonly Nornenia.Unify.WCF.IUnifyWcf unifyWCF;
        private readonly IItemValidationsFactory itemValidationsFactory;

        public FoldersController(Microsoft.Extensions.Logging.ILogger<FoldersController> logger, DTOConverter_ElementV1 dtoConverter, Nornenia.API.IPrincipalInfo currentUser, Nornenia.WCF.INorneniaWCF norneniaWCF, Nornenia.Unify.WCF.IUnifyWcf unifyWCF)
        {
            this.logger = logger;
            dtoConvert = dtoConverter ?? throw new ArgumentNullException(nameof(dtoConverter));
            this.currentUser = currentUser;
            this.norneniaWCF = norneniaWCF;
            this.unifyWCF = unifyWCF;
            
            // The validation factory is built per controller instance from the same WCF clients
            // the controller uses. The move endpoint draws its validations from it.
            var callbacks = new ItemValidationsUtils_Callbacks(unifyWCF, norneniaWCF);
            itemValidationsFactory = new ItemValidationsFactory(callbacks, this.logger);
        }

        /// <summary>
        /// Checks whether the folder exists in the repository
        /// </summary>
        /// <param name="itemUri">The Unify item identifier of a package or a folder</param>
        /// <response code="200">Folder exists</response>
        /// <response code="404">Folder does not exist</response>
        [HttpHead("summary", Name = nameof(ExistsFolder))]
        [ProducesResponseType(404)]
        [ProducesResponseType(200)]
        public IActionResult ExistsFolder([Required, ItemUriRequired(ItemUriRequiredAttribute.RequiredMode.Folder)] string itemUri, bool? existsDeleted)
        {
            logger.LogInformation(LoggingEvents.LIST, $"{nameof(ExistsFolder)} {itemUri.ToStringEx()}");

            var (path, name, deleted) = TryParsePath(itemUri);
            if (path == null)
            {
                return NotFound();
            }

            // Without existsDeleted, any resolvable folder counts as existing whether deleted or
            // not. With it, the deleted flag must match exactly.
            if (existsDeleted != null)
            {
                if (existsDeleted.Value != deleted)
                {
                    return NotFound();
                }
            }

            Response.Headers[ItemLinks.ITEM_URI] = itemUri;
            Response.Headers[ItemLinks.PATH] = name;
            Response.Headers[ItemLinks.TARGET_PATH] = path;

            return Ok();
        }

        /// <summary>
        /// Returns a null path when the URI cannot be resolved, either because the repository
        /// returns an empty path or because the call throws. Callers treat that null as "not
        /// found". The name is the last '/' segment of the full path.
        /// </summary>
        private (string Path, string Name, bool Deleted) TryParsePath(string itemUri)
        {
            try
            {
                var (path, deleted) = norneniaWCF.WebDavResolveUriToFullPathEx(itemUri);
                if (!string.IsNullOrEmpty(path))
                {
                    var name = path.Split('/').Last();
                    return (path, name, deleted);

                }
            }
            catch (Exception e)
            {
                logger.LogInformation(LoggingEvents.LIST, $"{nameof(ExistsFolder)} {itemUri}, Error : {e.Message}");
            }

            return (null, null, false);
        }

        /// <summary>
        /// Get folder summary with its fields and child objects (child links that do not exist in the Unify repository will be removed from the list)
        /// </summary>
        /// <param name="itemUri">The Unify item identifier of a package or a folder</param>
        /// <param name="accept">The type of information we want to receive "application/json" or "application/json+hateoas" </param>
        /// <param name="ifMatch">If-Match header</param>
        /// <param name="dataQueryOptions">Additional fetch fields settings</param>
        /// <response code="200">Success to get folder's metadata</response>
        /// <response code="400">Bad request - input parameters are missing, tenant name is not valid</response>
        /// <response code="401">Unauthorized - user does not have valid token (401), admin user is trying to change user's role in the tenant</response>
        /// <response code="403">Forbidden - user does not have permission to perform the operation</response>
        /// <response code="500">Repository error</response>
        /// <response code="304"> Not modified. The object has not changed based on the version of the object indicated by the provided hash code</response>
        [HttpGet("summary", Name = nameof(GetFolderSummary))]
        [ProducesResponseType(typeof(ApiError), 400)] // no ItemUri specified or wrong structure or other bad request
        [ProducesResponseType(304)]
        [ProducesResponseType(typeof(ApiError), 401)] // User not logged in
        [ProducesResponseType(typeof(ApiError), 403)] // User is not assigned to item
        [ProducesResponseType(typeof(ApiError), 500)] // there are no algorithms for given element type
        [ProducesResponseType(typeof(IDictionary<string, object>), 200)]
        public IActionResult GetFolderSummary([Required, ItemUriRequired(ItemUriRequiredAttribute.RequiredMode.Folder)] string itemUri, [FromHeader(Name = "Accept")] string accept, [FromHeader(Name = "If-Match")] string ifMatch, DataQueryOptions dataQueryOptions, bool returnDeleted)
        {
            logger.LogInformation(LoggingEvents.LIST, $"{nameof(GetFolderSummary)} {itemUri.ToStringEx()}");

            var hierarchyElement = unifyWCF.GetHierarchyElement(itemUri);
            
            // When returnDeleted is false, a logically deleted folder is reported as 404, just
            // like a folder that does not exist.
            if(hierarchyElement != null) {
                if(!returnDeleted) {
                    if(hierarchyElement.Deleted) {
                        hierarchyElement = null;
                    }
                }
            }

            if (hierarchyElement == null)
            {
                return NotFound();
            }

            if (ifMatch != null)
            {
                // A matching If-Match here answers 304 Not Modified rather than acting as a
                // precondition. The value is compared against the ETAGTEMPLATE-formatted hash, the
                // same form the ETag header is sent in.
                if (Equals(ifMatch, string.Format(FoldersAdapter.ETAGTEMPLATE, hierarchyElement.GetHashCode())))
                {
                    throw ApiException.NotModifiedInfo(LoggingEvents.LIST, $"Folder '{itemUri}' not modified");
                }
            }

            // Asking for deleted elements also turns on the special fields, so the deleted state
            // is visible in the result. The already-fetched element is passed on so it is not
            // fetched a second time.
            var result = GetItemSummary(itemUri, false, true, accept, returnDeleted || dataQueryOptions.IncludeAdditionalFields(), hierarchyElement: hierarchyElement);

            return Ok(result);
        }
        
        /// <summary>
        /// Checks whether the sub folder exists
        /// </summary>
        /// <param name="parentItemUri">The Unify item identifier of a package or a folder</param>
        /// <param name="name">The folder name</param>
        /// <response code="200">Folder exists</response>
        /// <response code="404">Folder does not exist</response>
        [HttpHead(Name = nameof(ExistsSubFolder))]
        [ProducesResponseType(200)]
        [ProducesResponseType(404)]
        public IActionResult ExistsSubFolder([Required, ItemUriRequired(ItemUriRequiredAttribute.RequiredMode.Folder)] string parentItemUri, [Required] string name)
        {
            logger.LogInformation(LoggingEvents.LIST, $"{nameof(ExistsSubFolder)} {parentItemUri.ToStringEx()}, {name.ToStringEx()}");

            try
            {
                var parentPath = norneniaWCF.WebDavResolveUriToFullPath(parentItemUri);
                if (!string.IsNullOrEmpty(parentPath))
                {
                    // The child path is the parent's full path plus '/' plus the given name; it
                    // exists only if it resolves back to a URI.
                    var path = $"{parentPath}/{name}";
                    var webDavPath = norneniaWCF.WebDavResolveFullPathToUri(path);
                    if (!string.IsNullOrEmpty(webDavPath))
                    { 
                        Response.Headers[ItemLinks.ITEM_URI] = webDavPath;
                        Response.Headers[ItemLinks.PATH] = name;
                        Response.Headers[ItemLinks.TARGET_PATH] = path;
                        return Ok(); // Empty Result because Head
                    }
                }
            }
            catch (Exception e)
            {
                logger.LogInformation(LoggingEvents.LIST, $"{nameof(ExistsSubFolder)} {parentItemUri.ToStringEx()}, {name.ToStringEx()}, Error : {e.Message}");
            }

            return NotFound(); // Empty Result because Head
        }

        /// <summary>
        /// Get list of folder child objects (child links that do not exist in the Unify repository will be removed from the list)
        /// </summary>
        /// <param name="accept">The type of information we want to receive "application/json" or "application/json+hateoas" </param>
        /// <param name="itemUri">The Unify item identifier of a package or a folder</param>
        /// <param name="dataQueryOptions">Additional fetch fields settings</param>
        /// <response code="200">Success to get name folder children</response>
        /// <response code="400">Bad request - input parameters are missing, tenant name is not valid</response>
        /// <response code="401">Unauthorized - user does not have valid token (401), admin user is trying to change user's role in the tenant</response>
        /// <response code="403">Forbidden - user does not have permission to perform the operation</response>
        /// <response code="500">Repository error</response>
        [HttpGet(Name = nameof(GetFolderChildren))]
        [ProducesResponseType(typeof(ApiError), 400)] // no ItemUri specified or wrong structure or other bad request
        [ProducesResponseType(typeof(ApiError), 401)] // User not logged in
        [ProducesResponseType(typeof(ApiError), 403)] // User is not assigned to item
        [ProducesResponseType(typeof(ApiError), 500)] // there are no algorithms for given element type
        [ProducesResponseType(typeof(List<IDictionary<string, object>>), 200)]
        public async Task<List<IDictionary<string, object>>> GetFolderChildren([Required, ItemUriRequired(ItemUriRequiredAttribute.RequiredMode.Folder)] string itemUri, [FromHeader(Name = "Accept")] string accept, DataQueryPagingOptions dataQueryOptions)
        {
            logger.LogInformation(LoggingEvents.LIST, $"{nameof(GetFolderChildren)} {itemUri.ToStringEx()}");


            var (ownChilds, count) = GetChildsForItemUri(itemUri, dataQueryOptions);
            var includeAdditionalFields = dataQueryOptions.IncludeAdditionalFields();
            var result = ToDTOChilds(ownChilds, accept, includeAdditionalFields);

            // The total child count goes in a header so a paging client can work out how many
            // pages exist; invariant culture keeps the number free of group separators.
            Response.Headers["NorneniaX-total-count"] = count.ToString(CultureInfo.InvariantCulture);
            return await Task.FromResult(result);
        }

        private (List<HierarchyElement> Childs, int TotalCount) GetChildsForItemUri(string itemUri, DataQueryPagingOptions pagingOptions)
        {
            var ownChildsAll = unifyWCF.GetHierarchyElementChildsWithLinks(itemUri);

            // With no paging values at all, every child is returned; if only one of PageNum and
            // PageSize is given, the other defaults (size 100, page 0).
            if (pagingOptions == null || (pagingOptions.PageNum == null && pagingOptions.PageSize == null))
            {
                return (ownChildsAll, ownChildsAll.Count);
            }

            var pageSize = pagingOptions.PageSize ?? 100;
            var pageNum = pagingOptions.PageNum ?? 0;

            // Pages are zero-based: PageNum 2 with PageSize 100 skips 200 children and takes the
            // next 100. A page past the end yields an empty list, and the total count is the full
            // child count either way.
            var ownChilds = ownChildsAll.Skip(pageSize * pageNum).Take(pageSize).ToList();
            return (ownChilds, ownChildsAll.Count);
        }

        /// <summary>
        /// Get folder child objects (child links that do not exist in the Unify repository will be removed from the list)
        /// </summary>
        private List<IDictionary<string, object>> ToDTOChilds(List<HierarchyElement> childs, string accept, bool includeAdditionalFields)
        {
            // A single fetcher is shared across all children so each format is requested through
            // it instead of being built per call.
            var formatFetcher = new ElementFormatFetcher(unifyWCF);
            // The same Accept rule as for a single summary applies: links are produced only for
            // the hateoas media type.
            var xhateoas = accept.HasHateoasSuffix() ? Url : null;

            var result = new List<IDictionary<string, object>>();
            foreach (var element in childs)
            {
                var format = formatFetcher.GetElementFormat(element.FormatId);

                var dic = dtoConvert.ToDTO(xhateoas, format, element, includeAdditionalFields);
                result.Add(dic);
            }

            return result;
        }

        /// <summary>
        /// Creates folder in the defined tenant
        /// </summary>
        /// <param name="accept">The type of information we want to receive "application/json" or "application/json+hateoas" </param>
        /// <param name="request">The create folder dto</param>
        /// <param name="dataQueryOptions">Additional fetch fields settings</param>
        /// <response code="201">Success to create folder</response>
        /// <response code="400">Bad request - input parameters are missing, tenant name is not valid</response>
        /// <response code="401">Unauthorized - user does not have valid token (401), admin user is trying to change user's role in the tenant</response>
        /// <response code="403">Forbidden - user does not have permission to perform the operation</response>
        /// <response code="500">Repository error</response>
        [HttpPost(Name = nameof(CreateFolder))]
        [ProducesResponseType(typeof(ApiError), 400)] // no ItemUri specified or wrong structure or other bad request
        [ProducesResponseType(typeof(ApiError), 401)] // User not logged in
        [ProducesResponseType(typeof(ApiError), 403)] // User is not assigned to item
        [ProducesResponseType(typeof(ApiError), 500)] // an unknown repository error
        [ProducesResponseType(typeof(IDictionary<string, object>), 201)]
        public IActionResult CreateFolder([FromBody] CreateFolderRequestDTO request, [FromHeader(Name = "Accept")] string accept, DataQueryOptions dataQueryOptions)
        {
            logger.LogInformation(LoggingEvents.INSERT, $"{nameof(CreateFolder)} {request.ToStringEx()}");
            if (request == null)
                throw new ArgumentNullException(nameof(request));

            var (format, itemUri) = CreateElement(request);
            return StatusCode(201, GetItemSummary(itemUri, true, true, accept, dataQueryOptions.IncludeAdditionalFields(), format: format));
        }

        private (ElementFormat Format, string ItemUri) CreateElement(CreateFolderRequestDTO createRequest)
        {
            var requestItuem = createRequest.ItemUri.ToItemURIOrDefault();

            var itemId = requestItuem.GetItemIdOriginal();
            var siteId = requestItuem.GetSiteIdOriginal();
            var parentHierarchyId = requestItuem.GetHierarchyIdOriginal();

            var parentElementType = unifyWCF.GetElementTypeForItemUri(parentHierarchyId, itemId);
            // The parent's element type decides which child types may be created beneath it. A
            // disallowed type is a client error (400) and is rejected before anything is written.
            if (!HierarchyElement.ChildTypeIsAllowed(parentElementType, createRequest.Type))
            {
                throw new ApiException(LoggingEvents.ERROR_SAVE, 400, $"Item {createRequest.Type} is not allowed to create in  { parentElementType }");
            }

            // A FormatId of 0 skips the availability check. A non-zero id must be among the
            // formats offered for the allowed child types under this parent.
            if (createRequest.FormatId != 0)
            {
                var availableFormats = unifyWCF.ListElementFormatsHierarchy(HierarchyElement.AllowedChildTypes(parentElementType), siteId, parentHierarchyId);
                if (availableFormats.FirstOrDefault(format => format.FormatId == createRequest.FormatId) == null)
                {
                    throw new ApiException(LoggingEvents.ERROR_SAVE, 400, $"Folder format id {createRequest.FormatId} is not available in {createRequest.ItemUri}");
                }
            }

            var folder = new HierarchyElement();
            // The fields are applied through the format, so an unknown key or a value that cannot
            // be set stops the whole create with a 500 before anything is saved.
            var format = unifyWCF.GetElementFormat(createRequest.FormatId, false);
            if (createRequest.Fields != null)
            {
                foreach (var item in createRequest.Fields)
                {
                    try
                    {
                        folder[item.Key, format] = item.Value;
                    }
                    catch (Exception e)
                    {
                        var res = logger.WithError($"Error setting value = { item.Value.ToStringEx() }, [{ item.Key }], format id = {format.Id}").Exception(e).Log();
                        throw new ApiException(LoggingEvents.ERROR_SAVE, 500, res.Message);
                    }
                }
            }

            // This runs after the request fields are applied, so Name, FormatId and Type from the
            // request overwrite any same-named values passed in Fields.
            prepareFolderForSave(folder, createRequest.Name, createRequest.FormatId, createRequest.Type, currentUser);

            // When the repository recommends a different name, for example because of a clash,
            // that name replaces the requested one instead of the create failing.
            var itemNameVal = unifyWCF.ValidateElementNameForCreate(folder.WebDavName, createRequest.ItemUri, createRequest.FormatId);
            if (itemNameVal != null) {
                if (itemNameVal.RecommendedName != null) {
                    folder.WebDavName = itemNameVal.RecommendedName;
                }
            }

            // The required-field check runs last, after the name and system values are set, and
            // before the item is created in the repository.
            validateRequiredAdditionalFields(folder, format);

            string itemUri = norneniaWCF.RepositoryCreateItem(createRequest.ItemUri, folder.ToNameValueList());

            return (format, itemUri);
        }

        private static void validateRequiredAdditionalFields(HierarchyElement folder, ElementFormat format) {
            if (folder == null)
                throw new ArgumentNullException(nameof(folder));
            if (format == null)
                throw new ArgumentNullException(nameof(format));

            // System fields are left out here because prepareFolderForSave or the repository sets
            // them. A field counts as missing only when its value is null, so an empty string
            // passes.
            var missingRequired = format.ElementFieldViewSettings
                .Where(f => f.IsRequired && !f.SystemField && folder[f.Field] == null)
                .Select(f => f.CommonName).ToList();

            if(missingRequired.Count > 0) {
                throw new ApiException(LoggingEvents.ERROR_SAVE, 400, $"Missing required values: " + missingRequired.Select(error => error.FormatValue()).JoinNotNull(", "));
            }
        }

        /// <summary>
        /// Updates folder in the defined tenant
        /// </summary>
        /// <param name="accept">The type of information we want to receive "application/json" or "application/json+hateoas" </param>
        /// <param name="itemUri">The Unify item identifier of a package or a folder</param>
        /// <param name="fields">The fields (metadata) the folder has to be changed to</param>
        /// <param name="dataQueryOptions">Additional fetch fields settings</param>
        /// <param name="ifMatch">If-Match header</param>
        /// <response code="201">Success to update folder</response>
        /// <response code="400">Bad request - input parameters are missing, tenant name is not valid</response>
        /// <response code="401">Unauthorized - user does not have valid token (401), admin user is trying to change user's role in the tenant</response>
        /// <response code="403">Forbidden - user does not have permission to perform the operation</response>
        /// <response code="500">Repository error</response>
        [HttpPatch(Name = nameof(UpdateFolder))]
        [Consumes("application/json")]
        [ProducesResponseType(typeof(ApiError), 400)] // no ItemUri specified or wrong structure or other bad request
        [ProducesResponseType(typeof(ApiError), 401)] // User not logged in
        [ProducesResponseType(typeof(ApiError), 403)] // User is not assigned to item
        [ProducesResponseType(typeof(ApiError), 500)] // an unknown repository error
        [ProducesResponseType(typeof(ApiError), 412)]
        [ProducesResponseType(typeof(IDictionary<string, object>), 201)]
        public IActionResult UpdateFolder([FromQuery, Required, ItemUriRequired(ItemUriRequiredAttribute.RequiredMode.Folder)] string itemUri, [Required, FromBody] Dictionary<string, object> fields, [FromHeader(Name = "Accept")] string accept, [FromHeader(Name = "If-Match")] string ifMatch, DataQueryOptions dataQueryOptions)
        {
            logger.LogInformation(LoggingEvents.UPDATE, $"{nameof(UpdateFolder)} {itemUri.ToStringEx()}, {fields.ToStringEx()}");

            if (fields == null || fields.Count == 0)
                throw new ApiException(LoggingEvents.ERROR_SAVE, 400, "Request object is empty");

            var folder = unifyWCF.GetHierarchyElement(itemUri);
            // The name is captured before any fields are applied, so saveFolderMetadata can tell
            // whether this update renamed the folder.
            var originalName = folder.WebDavName;

            // The version check runs before the fields are applied, so a stale If-Match rejects
            // the request with the stored element untouched.
            checkIfMatchFailed(ifMatch, folder, LoggingEvents.UPDATE);

            var format = unifyWCF.GetElementFormat(folder.FormatId, false);
            if (fields != null)
            {
                foreach (var item in fields)
                {
                    try
                    {
                        folder[item.Key, format] = item.Value;
                    }
                    catch (Exception e)
                    {
                        var res = logger.WithError($"Error setting value = { item.Value.ToStringEx() }, [{ item.Key }], format id = {format.Id}").Exception(e).Log();
                        throw new ApiException(LoggingEvents.ERROR_SAVE, 500, res.Message);
                    }
                }
            }
            
            return saveFolderMetadata(itemUri, accept, dataQueryOptions.IncludeAdditionalFields(), folder, originalName, format);
        }

        ///<summary>
        /// Updates folder in the defined tenant
        /// </summary>
        /// <param name="accept">The type of information we want to receive "application/json" or "application/json+hateoas" </param>
        /// <param name="itemUri">The Unify item identifier of a package or a folder</param>
        /// <param name="patch">The JsonPatchDocument is designed from the list of patch operations. Each operation contains the name, its value and the path to the fields it should be applied. The path by default is /fields/, but it can be used below /fields/ to specify a sub field</param>
        /// <param name="dataQueryOptions">Additional fetch fields settings</param>
        /// <param name="ifMatch">If-Match header</param>
        /// <response code="201">Success to update folder</response>
        /// <response code="400">Bad request - input parameters are missing, tenant name is not valid</response>
        /// <response code="401">Unauthorized - user does not have valid token (401), admin user is trying to change user's role in the tenant</response>
        /// <response code="403">Forbidden - user does not have permission to perform the operation</response>
        /// <response code="409">Conflict - cannot rename the folder, the folder with the same name exists in the parent folder</response>
        /// <response code="500">Server error</response>
        [HttpPatch("patch",Name = nameof(PatchFolder))]
        [Consumes("application/json-patch+json")]
        [ProducesResponseType(typeof(ApiError), 400)] // no ItemUri specified or wrong structure or other bad request
        [ProducesResponseType(typeof(ApiError), 401)] // User not logged in
        [ProducesResponseType(typeof(ApiError), 403)] // User is not assigned to item
        [ProducesResponseType(typeof(ApiError), 500)] // an unknown repository error
        [ProducesResponseType(typeof(ApiError), 409)]
        [ProducesResponseType(typeof(ApiError), 412)]
        [ProducesResponseType(typeof(IDictionary<string, object>), 201)]
        public IActionResult PatchFolder([Required, ItemUriRequired(ItemUriRequiredAttribute.RequiredMode.Folder), FromQuery] string itemUri, [Required, FromBody] JsonPatchDocument<IDictionary<string, object>> patch, [FromHeader(Name = "Accept")] string accept, [FromHeader(Name = "If-Match")] string ifMatch, DataQueryOptions dataQueryOptions)
        {
            logger.LogInformation(LoggingEvents.UPDATE, $"{nameof(PatchFolder)} {itemUri.ToStringEx()}, {patch.ToStringEx()}");
            if (patch == null || patch.Operations.Count == 0)
                throw new ApiException(LoggingEvents.ERROR_SAVE, 400, "Request object is empty");

            var element = unifyWCF.GetHierarchyElement(itemUri);
            var originalName = element.WebDavName;

            checkIfMatchFailed(ifMatch, element, LoggingEvents.UPDATE);
            var formatFetcher = new ElementFormatFetcher(unifyWCF);
            var format = formatFetcher.GetElementFormat(element.FormatId);

            patchFolder(patch, itemUri, element, format);

            return saveFolderMetadata(itemUri, accept, dataQueryOptions.IncludeAdditionalFields(), element, originalName, format);
        }

        private IActionResult saveFolderMetadata(string itemUri, string accept, bool additionalFields, HierarchyElement folder, string originalFolderName, ElementFormat format) {
            // The name is validated only when the update changed it, and a recommended name
            // silently replaces the requested one.
            if (originalFolderName != folder.WebDavName)
            {
                var itemNameVal = unifyWCF.ValidateElementNameForUpdate(folder.WebDavName, itemUri);
                if (itemNameVal != null) {
                    if (itemNameVal.RecommendedName != null) {
                        folder.WebDavName = itemNameVal.RecommendedName;
                    }
                }
            }

            // Unlike validateRequiredAdditionalFields, this check also covers system fields that
            // are marked as required.
            var missingRequired = format.ElementFieldViewSettings
                .Where(f => f.IsRequired && folder[f.Field] == null)
                .Select(f => f.CommonName).ToList();

            if(missingRequired.Count > 0) {
                throw new ApiException(LoggingEvents.ERROR_SAVE, 400, $"Missing required values: {missingRequired.ToStringEx()}");
            }

            // The modify call returns the item URI to use from here on, and the summary, Location
            // and ETag headers are built from that new URI.
            var itemUriNew = norneniaWCF.RepositoryModifyItem(itemUri, folder.ToNameValueList());
            var elementDTO = GetItemSummary(itemUriNew, true, true, accept, additionalFields, format: format);
            return StatusCode(201, elementDTO);
        }

        /// <summary>
        /// Moves folder in the repository to another place (the targetItemUri folder)
        /// </summary>
        /// <param name="accept">The type of information we want to receive "application/json" or "application/json+hateoas" </param>
        /// <param name="itemUri">The Unify item identifier of the folder to move</param>
        /// <param name="targetItemUri">The Unify item identifier of the folder to move the folder to</param>
        /// <param name="patch">Changes applied to the folder before it is moved</param>
        /// <param name="dataQueryOptions">Additional fetch fields settings</param>
        /// <param name="ifMatch">If-Match header</param>
        /// <response code="200">Success to move folder</response>
        /// <response code="400">Bad request - input parameters are missing, tenant name is not valid</response>
        /// <response code="401">Unauthorized - user does not have valid token (401), admin user is trying to change user's role in the tenant</response>
        /// <response code="403">Forbidden - user does not have permission to perform the operation</response>
        /// <response code="412">Precondition failed, base/current version of the object has changed (for example the object has been modified by another user since the current user fetched it), the ETag hash code does not match</response>
        /// <response code="500">Repository error</response>
        [HttpPost("move", Name = nameof(MoveFolder))]
        [ProducesResponseType(typeof(ApiError), 400)] // no ItemUri specified or wrong structure or other bad request
        [ProducesResponseType(typeof(ApiError), 401)] // User not logged in
        [ProducesResponseType(typeof(ApiError), 403)] // User is not assigned to item
        [ProducesResponseType(typeof(ApiError), 500)] // an unknown repository error
        [ProducesResponseType(typeof(ApiError), 412)]
        [ProducesResponseType(typeof(IDictionary<string, object>), 201)]
        public async Task<IActionResult> MoveFolder([Required, FromQuery, ItemUriRequired(ItemUriRequiredAttribute.RequiredMode.Folder)] string itemUri, [Required, FromQuery, ItemUriRequired(ItemUriRequiredAttribute.RequiredMode.Folder)] string targetItemUri, [Required, FromBody] JsonPatchDocument<IDictionary<string, object>> patch, [FromHeader(Name = "Accept")] string accept, [FromHeader(Name = "If-Match")] string ifMatch, DataQueryOptions dataQueryOptions)
        {
            logger.LogInformation(LoggingEvents.UPDATE, $"{nameof(MoveFolder)} {itemUri}  to folder {targetItemUri}, {patch.ToStringEx()}");


            var (itemValidations, validationUtils) = itemValidationsFactory.Build(new ItemValidationsUtils_Callbacks.BuildOptions { FailEvent = LoggingEvents.UPDATE });

            var sourceUri = new ItemURI(itemUri);
            var destUri = new ItemURI(targetItemUri);
            // A link-to-itself URI is refused before any validation or repository work is done.
            if(sourceUri.IsLinkItselve) {
                throw new InvalidOperationException("Can't move package itself");
            }

            var canMove = await itemValidations.CanMoveFolder(sourceUri, destUri);
            if (!canMove)
            {
                throw new ApiException("Error loading folder data",LoggingEvents.UPDATE, 500);
            }

            var sourceFolders = await GetSourceAndDestItemInfo(validationUtils, sourceUri, destUri);
            if(sourceFolders == null) {
                throw new ApiException("Error loading folder data",LoggingEvents.ERROR_VALIDATION, 500);
            }

            // The If-Match value is checked against the source folder as loaded for the move,
            // before any patch is applied to it.
            checkIfMatchFailed(ifMatch, sourceFolders.Source, LoggingEvents.UPDATE);
            if (validationUtils.VerifyChildTypeIsAllowed(sourceFolders.Target.ElementType, sourceFolders.Source.ElementType))
            {
                throw new ApiException("Error loading folder data",LoggingEvents.UPDATE, 500);
            }

            var (linkAlreadyExists, _) = await validationUtils.VerifyLinkAlreadyExists(destUri, sourceUri, sourceFolders.Source.WebDavName);
            if (linkAlreadyExists)
            {
                throw new ApiException("Error loading folder data",LoggingEvents.ERROR_VALIDATION, 500);
            }

            // The patch renames or edits the source before the name-uniqueness check, so the check
            // sees the name the folder will have in the target.
            patchFolder(patch, itemUri, sourceFolders.Source, sourceFolders.Format);
            validateRequiredAdditionalFields(sourceFolders.Source, sourceFolders.Format);
            var (nameMixed, nameVal) = await validationUtils.CheckUniqueElementName(sourceFolders.Source.WebDavName, sourceFolders.Source.FormatId, destUri);
            if(nameMixed) {
                throw new ApiException("Error loading folder data",LoggingEvents.ERROR_VALIDATION, 500);
            }

            // The move goes ahead if no clash was found, or if the only match is the target folder
            // itself, compared case-insensitively. Any other existing match falls through to the
            // error below.
            if((nameVal == null) || string.Equals(nameVal.FoundItemUri, destUri.ShortUrl, StringComparison.InvariantCultureIgnoreCase)) {
                var itemUriNew = await validationUtils.MoveElement(sourceFolders.Source, sourceFolders.Target);
                var folder = unifyWCF.GetHierarchyElement(itemUriNew);
                var element = GetItemSummary(itemUriNew, true, true, accept, dataQueryOptions.IncludeAdditionalFields(), folder);
                return Ok(element);
            } 
            
            throw new ApiException($"Folder with the same name, '{nameVal.RecommendedName}', already exists in target dir, please rename folder.", LoggingEvents.UPDATE, 500);
        }
        
        /// <summary>
        /// Returns null as soon as the source, its format or the target cannot be fetched. The
        /// messages passed in label each failed lookup.
        /// </summary>
        private static async Task<SourceAndTargetInfo> GetSourceAndDestItemInfo(IItemValidationUtils validations, ItemURI sourceUri, ItemURI destUri)
        {
            var info = new SourceAndTargetInfo();

            info.Source = await validations.FetchHierarchyElement(sourceUri, "Source folder doesn't exists");
            if (info.Source == null)
            {
                return null;
            }
            
            info.Format = await validations.FetchElementFormatById(info.Source.FormatId, "Source folder format");
            if (info.Format == null)
            {
                return null;
            }

            info.Target = await validations.FetchHierarchyElement(destUri, "Destination folder doesn't exists");
            if (info.Target == null)
            {
                return null;
            }

            return info;
        }
        

        /// <summary>
        /// Applies the patch to the folder metadata
        /// </summary>
        private void patchFolder(JsonPatchDocument<IDictionary<string, object>> patch, string itemUri, HierarchyElement folder, ElementFormat format)
        {
            if (patch != null)
            {
                // The patch is applied to a DTO built from the in-memory element, not one reloaded
                // from the repository, so earlier changes to the element are kept.
                var dtoEditContainer = GetItemSummary(itemUri, hierarchyElement: folder);
                var itemAdaperPatch = new FoldersAdapter(folder, format, new inPoint.Common.HierarchyItemUtils.ElementFieldParser());
                var patchResult = patch.PatchElement(dtoEditContainer, itemAdaperPatch);
                // Any patch error aborts before the element is touched, so a partly applied patch
                // never reaches the folder.
                patchResult.FailOnErrors(LoggingEvents.UPDATE);
                
                foreach (var item in dtoEditContainer)
                {
                    // Special fields, those starting with the special-field prefix, are read-only
                    // DTO values and are not written back to the element.
                    if (item.Key.StartsWith(Shared.SpecialFields.PREFIX, StringComparison.InvariantCultureIgnoreCase)) { continue; }
                    folder[item.Key, format] = item.Value;
                }
            }
        }

        /// <summary>
        /// Deletes the folder from the repository
        /// </summary>
        /// <param name="itemUri">The Unify item identifier of the folder</param>
        /// <param name="ifMatch">If-Match header</param>
        /// <response code="200">Success to delete folder</response>
        /// <response code="400">Bad request - input parameters are missing, tenant name is not valid</response>
        /// <response code="401">Unauthorized - user does not have valid token (401), admin user is trying to change user's role in the tenant</response>
        /// <response code="403">Forbidden - user does not have permission to perform the operation</response>
        /// <response code="412">Precondition failed, the ETag hash code does not match</response>
        /// <response code="500">Repository error</response>
        [HttpDelete(Name = nameof(DeleteFolder))]
        [ProducesResponseType(typeof(ApiError), 400)] // no ItemUri specified or wrong structure or other bad request
        [ProducesResponseType(typeof(ApiError), 401)] // User not logged in
        [ProducesResponseType(typeof(ApiError), 403)] // User is not assigned to item
        [ProducesResponseType(typeof(ApiError), 500)] // an unknown repository error
        [ProducesResponseType(typeof(ApiError), 412)]
        [ProducesResponseType(typeof(bool), 200)]
        public IActionResult DeleteFolder([ItemUriRequired(ItemUriRequiredAttribute.RequiredMode.Folder), Required] string itemUri, [FromHeader(Name = "If-Match")] string ifMatch)
        {
            logger.LogInformation(LoggingEvents.DELETE, $"{nameof(DeleteFolder)} {itemUri.ToStringEx()}");

            // The folder is fetched only when a version check is requested, which saves a
            // repository call for unconditional deletes.
            if (ifMatch != null)
            {
                var folder = unifyWCF.GetHierarchyElement(itemUri);
                checkIfMatchFailed(ifMatch, folder, LoggingEvents.DELETE);
            }

            // Dependent objects are removed first, then the folder is deleted logically. It stays
            // in the repository marked as deleted, which is why the HEAD and summary calls can
            // still report deleted folders.
            unifyWCF.DeleteItemDependentObjects(itemUri);
            norneniaWCF.RepositoryLogicalDeleteItem(itemUri);
            return Ok(true);
        }

        private void prepareFolderForSave(HierarchyElement folder, string newWebDavName, int formatId, ElementType elementType, Nornenia.API.IPrincipalInfo currentUser)
        {
            folder.WebDavName = newWebDavName;
            // Creation and modification share one local-time timestamp.
            folder.CreationDate = folder.ModifiedDate = DateTime.Now;
            folder.FormatId = formatId;
            folder.ElementType = elementType;
            // The creator and modifier ids are set here only for tenant admins; for other users
            // these fields stay as they are.
            if (isTenantAdminUser())
            {
                folder.CreatorId = currentUser.Id;
                folder.ModifiedId = currentUser.Id;
            }
        }

        private bool isTenantAdminUser()
        {
            return workplace.server.usermodule.Manager.IsTenantAdmin(currentUser);
        }

        private bool isSpecialTenantAdminUser()
        {
            return workplace.server.usermodule.Manager.IsSpecialTenantAdminUser(currentUser);
        }

        /// <summary>
        /// The format and element are fetched only when the caller did not supply them. The ETag
        /// header uses ETAGTEMPLATE around the element's hash code, and the Location header points
        /// at the summary route for the element's URI.
        /// </summary>
        private IDictionary<string, object> GetItemSummary(string itemUri, bool setHeaderSelf = false, bool setHeaderHashCode = false, string accept = null, bool showSpecialFields = false, HierarchyElement hierarchyElement = null, ElementFormat format = null)
        {
            if (format == null)
            {
                format = unifyWCF.GetElementFormatByItemUri(itemUri);
            }

            if(hierarchyElement == null)
            {
                hierarchyElement = unifyWCF.GetHierarchyElement(itemUri);
            }

            if (setHeaderSelf)
            {
                Response.Headers.Add("Location", Url.Link(nameof(GetFolderSummary), new { hierarchyElement.ItemUri }));
            }

            if (setHeaderHashCode)
            {
                Response.Headers.Add("ETag", string.Format(FoldersAdapter.ETAGTEMPLATE, hierarchyElement.GetHashCode()));
            }

            // HATEOAS links are produced only when the Accept value has the hateoas suffix;
            // otherwise no URL helper is passed and plain JSON is returned.
            var urlHelper = accept.HasHateoasSuffix() ? Url : null;

            var result = dtoConvert.ToDTO(urlHelper, format, hierarchyElement, showSpecialFields);

            return result;
        }
        
        private static void checkIfMatchFailed(string ifMatch, HierarchyElement hierarchyElement, LoggingEvents loggingEvent)
        {
            // A missing If-Match header skips the version check, so the update goes ahead
            // unconditionally.
            if (ifMatch != null)
            {
                // Like the summary check, the If-Match value is compared against the hash code
                // formatted with ETAGTEMPLATE, ignoring case. A null element turns
                // the right side into null, so any supplied If-Match then fails with 412.
                if (!ifMatch.Equals(hierarchyElement == null ? null : string.Format(FoldersAdapter.ETAGTEMPLATE, hierarchyElement.GetHashCode()), StringComparison.InvariantCultureIgnoreCase))
                {
                    throw ApiException.IfMatchError(loggingEvent, "The folder has been changed since it was fetched");
                }
            }
        }

        /// <summary>
        /// Holds the results of the move lookups: the folder to move, its format, and the
        /// destination folder.
        /// </summary>
        private class SourceAndTargetInfo
        {
            public HierarchyElement Source;
            public ElementFormat Format;
            public HierarchyElement Target;
        }
    }
}
