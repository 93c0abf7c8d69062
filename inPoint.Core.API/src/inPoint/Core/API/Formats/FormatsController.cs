using Microsoft.AspNetCore.Mvc;
using inPoint.Core.API.Shared;
using Microsoft.Extensions.Logging;
using inPoint.Core.API.Shared.DTOConverter;
using inPoint.Core.SDK.Shared;
using Nornenia.Unify.Common;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;

namespace inPoint.Core.API.Formats
{
	/// <summary>
	/// Every endpoint below requires an authorized caller; the current user is injected but the
	/// calls go through the Unify service, which is passed no user explicitly.
	/// </summary>
	[ApiAuthorize]
	[Route("api/v{version:apiVersion}/formats")]
	[Produces("application/json", "application/json+hateoas")]
	[ApiController]
	public class FormatsController : Controller
	{
		private readonly ILogger _logger;
		private readonly IDTOConverter_Format _converter;
		private readonly Nornenia.WCF.INorneniaWCF _wcf;
		private readonly Nornenia.API.IPrincipalInfo _currentUser;
		private readonly Nornenia.Unify.WCF.IUnifyWcf _unifyWCF;

		/// <summary>
		/// All dependencies come from dependency injection; the Nornenia WCF client, converter and user
		/// are held even though only the Unify client is used by the endpoints shown.
		/// </summary>
		public FormatsController(ILogger<FormatsController> logger, IDTOConverter_Format converter, Nornenia.API.IPrincipalInfo currentUser, Nornenia.WCF.INorneniaWCF norneniaWCF, Nornenia.Unify.WCF.IUnifyWcf unifyWCF)
		{
			_logger = logger;
			_converter = converter;
			_currentUser = currentUser;
			_wcf = norneniaWCF;
			_unifyWCF = unifyWCF;
		}

		/// <summary>
		/// Returns a list of folder format
		/// </summary>
        /// <param name="itemUri">Item URI of folder, on which it tries to locate format</param>
        /// <returns>List of <see cref="Formats.FolderFormatResultDTO"/></returns>
		/// <response code="200">Ok</response>
		/// <response code="400">Bad request, validation of at least one input parameter failed</response>
		/// <response code="401">Unauthorized</response>
		/// <response code="403">Forbidden</response>
		/// <response code="500">Internal server error</response>
		[ProducesResponseType(typeof(List<FolderFormatResultDTO>), 200)]
		[ProducesResponseType(typeof(SDK.ApiErrors.ApiError), 400)]
		[ProducesResponseType(typeof(SDK.ApiErrors.ApiError), 401)]
		[ProducesResponseType(typeof(SDK.ApiErrors.ApiError), 403)]
		[ProducesResponseType(typeof(SDK.ApiErrors.ApiError), 500)]
		[HttpGet("folders", Name = "GetFormatFolder")]
		public async Task<List<FolderFormatResultDTO>> GetFormatFolder([Required, ItemUriRequired(ItemUriRequiredAttribute.RequiredMode.Folder)]string itemUri)
        {
            _logger.LogInformation(LoggingEvents.OPERATION_STARTED, "Get folder format setting on itemUri: {itemUri}", itemUri.ToStringEx());

            // The remote lookup runs synchronously on the request thread; the returned format is
            // used without a null check, so a lookup that yields no format surfaces as an error
            // from the property access below.
            var format = _unifyWCF.GetElementFormatByItemUri(itemUri);
            // Only the element (folder) field view settings are converted here; the document
            // settings on the same format are ignored by this endpoint.
            return await Task.FromResult<List<FolderFormatResultDTO>>(_converter.GetActiveSettingsDTOs(format.ElementFieldViewSettings));
        }

        /// <summary>
		/// Returns a list od document formats for document - required itemURI pointing to containing folder and documentID
		/// </summary>
        /// <param name="itemUri">Item URI of folder, on which it tries to locate format</param>
        /// <returns>List of <see cref="Formats.DocumentFormatResultDTO"/></returns>
		/// <response code="200">Ok</response>
		/// <response code="400">Bad request, validation of at least one input parameter failed</response>
		/// <response code="401">Unauthorized</response>
		/// <response code="403">Forbidden</response>
		/// <response code="500">Internal server error</response>
        [ProducesResponseType(typeof(List<DocumentFormatResultDTO>), 200)]
		[ProducesResponseType(typeof(SDK.ApiErrors.ApiError), 400)]
		[ProducesResponseType(typeof(SDK.ApiErrors.ApiError), 401)]
		[ProducesResponseType(typeof(SDK.ApiErrors.ApiError), 403)]
		[ProducesResponseType(typeof(SDK.ApiErrors.ApiError), 500)]
		[HttpGet("docs", Name = "GetFormatDocument")]
		public async Task<List<DocumentFormatResultDTO>> GetFormatDocument([Required, ItemUriRequired]string itemUri)
        {
            // ToStringEx is used for logging the address rather than the raw value, and the call
            // is made on the already validated parameter.
            _logger.LogInformation(LoggingEvents.OPERATION_STARTED, "Get document format setting on itemUri: {itemUri}", itemUri.ToStringEx());  
       
            var format = _unifyWCF.GetElementFormatByItemUri(itemUri);
            // Same lookup as the folder endpoint, but the document field view settings are
            // converted instead, so one format serves both endpoints.
            return await Task.FromResult<List<DocumentFormatResultDTO>>(_converter.GetActiveSettingsTODs(format.DocumentFieldViewSettings));
        }

        /// <summary>
		/// Returns a list of folder format
		/// </summary>
        /// <param name="id">Folder format similar to elementFormat, so elemtnFormatId should be used</param>
        /// <returns>List of <see cref="Formats.FolderFormatResultDTO"/></returns>
		/// <response code="200">Ok</response>
		/// <response code="400">Bad request, validation of at least one input parameter failed</response>
		/// <response code="401">Unauthorized</response>
		/// <response code="403">Forbidden</response>
		/// <response code="500">Internal server error</response>
		[ProducesResponseType(typeof(List<FolderFormatResultDTO>), 200)]
		[ProducesResponseType(typeof(SDK.ApiErrors.ApiError), 400)]
		[ProducesResponseType(typeof(SDK.ApiErrors.ApiError), 401)]
		[ProducesResponseType(typeof(SDK.ApiErrors.ApiError), 403)]
		[ProducesResponseType(typeof(SDK.ApiErrors.ApiError), 500)]
		[HttpGet("folders/{id}", Name = "GetFormatFolderById")]
		public async Task<List<FolderFormatResultDTO>> GetFormatFolderById([Required]int id)
        {
            // The id is not range-checked here; any int that binds reaches GetElementFormat
            // unchanged, including zero and negatives.
            _logger.LogInformation(LoggingEvents.OPERATION_STARTED, "Get folder format setting with id: {id}", id);
        
            // Looks up by format number directly, so unlike the address endpoints no folder
            // requirement applies to the caller's input.
            var format = _unifyWCF.GetElementFormat(id);
            return await Task.FromResult<List<FolderFormatResultDTO>>(_converter.GetActiveSettingsDTOs(format.ElementFieldViewSettings));
        }

        /// <summary>
		/// Returns a list od document formats for document - required Format Id
		/// </summary>
        /// <param name="id">FormatId</param>
        /// <returns>List of <see cref="Formats.DocumentFormatResultDTO"/></returns>
		/// <response code="200">Ok</response>
		/// <response code="400">Bad request, validation of at least one input parameter failed</response>
		/// <response code="401">Unauthorized</response>
		/// <response code="403">Forbidden</response>
		/// <response code="500">Internal server error</response>
        [ProducesResponseType(typeof(List<DocumentFormatResultDTO>), 200)]
		[ProducesResponseType(typeof(SDK.ApiErrors.ApiError), 400)]
		[ProducesResponseType(typeof(SDK.ApiErrors.ApiError), 401)]
		[ProducesResponseType(typeof(SDK.ApiErrors.ApiError), 403)]
		[ProducesResponseType(typeof(SDK.ApiErrors.ApiError), 500)]
		[HttpGet("docs/{id}", Name = "GetFormatDocumentById")]
		public async Task<List<DocumentFormatResultDTO>> GetFormatDocumentById([Required]int id)
        {
            _logger.LogInformation(LoggingEvents.OPERATION_STARTED, "Get document format setting with id: {id}", id);

            var format = _unifyWCF.GetElementFormat(id);
            // Mirrors GetFormatFolderById but returns the document field view settings of the same
            // format number.
            return await Task.FromResult<List<DocumentFormatResultDTO>>(_converter.GetActiveSettingsTODs(format.DocumentFieldViewSettings));
        }

        /// <summary>
		/// Returns a list of all format elements with format Ids - structure is Element entity -> Folder / Document
		/// </summary>
        /// <param name="itemUri">Item Uri of requested element format</param>
        /// <returns>Dictionary of <see cref="ElementType"/> and <see cref="Formats.FolderFormatDTO"/></returns>
		/// <response code="200">Ok</response>
		/// <response code="400">Bad request, validation of at least one input parameter failed</response>
		/// <response code="401">Unauthorized</response>
		/// <response code="403">Forbidden</response>
		/// <response code="500">Internal server error</response>
		[ProducesResponseType(typeof(IDictionary<ElementType, List<FolderFormatDTO>>), 200)]
		[ProducesResponseType(typeof(SDK.ApiErrors.ApiError), 400)]
		[ProducesResponseType(typeof(SDK.ApiErrors.ApiError), 401)]
		[ProducesResponseType(typeof(SDK.ApiErrors.ApiError), 403)]
		[ProducesResponseType(typeof(SDK.ApiErrors.ApiError), 500)]
		[HttpGet("folders/list", Name = "ListFolderFormats")]
		public async Task<IDictionary<ElementType, List<FolderFormatDTO>>> ListFolderFormats([Required, ItemUriRequired(ItemUriRequiredAttribute.RequiredMode.Folder)] string itemUri)
        {
            _logger.LogInformation(LoggingEvents.OPERATION_STARTED, "Get folder format elements and their format Ids with itemUri {itemUri}", itemUri.ToStringEx());

            // Lists every format available at the folder address; ItemUriRequired in folder mode
            // rejects addresses that are not folders before this runs.
            var formats = _unifyWCF.ListElementFormats(itemUri);
            var ret = new Dictionary<ElementType, List<FolderFormatDTO>>();

            foreach (var format in formats)
            {
                // Grouping by ElementType: the first format of a kind creates its list, later ones
                // of the same kind append to it, so each kind appears once as a key and keeps its
                // formats in the order ListElementFormats returned them.
                if (ret.ContainsKey(format.ElementType))
                {
                    // FormatId and Caption are the only fields carried into the response; other
                    // format data is dropped.
                    ret[format.ElementType].Add(new FolderFormatDTO(format.FormatId, format.Caption));
                }
                else
                {
                    // Add is reached only when the key is absent, so it never throws for a
                    // duplicate key; an empty result from ListElementFormats yields an empty
                    // dictionary rather than null.
                    ret.Add(format.ElementType, new List<FolderFormatDTO> { new FolderFormatDTO(format.FormatId, format.Caption) });
                }
            }

            // The dictionary is already built synchronously; Task.FromResult only wraps it to fit
            // the async signature, and nothing is awaited on the remote call.
            return await Task.FromResult(ret);
        }
	}
}
