using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Nornenia.Unify.Common;
using Nornenia.Unify.WCF;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.ComponentModel.DataAnnotations;
using Nornenia.Unify.CommonItemURI;
using inPoint.Core.API.Shared;
using ItemURI = Nornenia.API.ItemURI;

namespace inPoint.Core.API.Links
{
	[Produces("application/json", "application/json+hateoas")]
	[Route("api/v{version:apiVersion}/links")]
	[ApiController]
	[ApiAuthorize]
	public class LinksController : Controller
	{
		readonly ILogger Logger;
		readonly IUnifyWcf UnifyWcf;

		/// <summary>
		/// Both dependencies are supplied by dependency injection; the WCF client is shared by
		/// every action in this controller.
		/// </summary>
		public LinksController(ILogger<LinksController> logger, IUnifyWcf unifyWcf)
		{
			Logger = logger;
			UnifyWcf = unifyWcf;
		}

		/// <summary>
		/// Get Document Links
		/// </summary>
		/// <param name="itemUri">Document item uri</param>
		/// <returns>Document Link</returns>
		/// <response code="200">Return DocumentLink[] object</response>
		/// <response code="204">Document Link WCF call return null and/or there is no link</response>
		/// <response code="400">Bad request or bad document uri parameter value</response>
		/// <response code="401">Unauthorized to access the resource</response>
		/// <response code="403">Forbidden to access the service</response>
		/// <response code="500">Some system error occured in communication with WCF or Mediator</response>
		[ProducesResponseType(typeof(DocumentLink[]), StatusCodes.Status200OK)]
		[ProducesResponseType(StatusCodes.Status204NoContent)]
		[ProducesResponseType(typeof(SDK.ApiErrors.ApiError), StatusCodes.Status400BadRequest)]
		[ProducesResponseType(typeof(SDK.ApiErrors.ApiError), StatusCodes.Status401Unauthorized)]
		[ProducesResponseType(typeof(SDK.ApiErrors.ApiError), StatusCodes.Status403Forbidden)]
		[ProducesResponseType(typeof(SDK.ApiErrors.ApiError), StatusCodes.Status500InternalServerError)]
		[HttpGet("document/from", Name = "GetSourceDocumentLinks")]
		public async Task<ActionResult<FolderLink[]>>GetSourceDocumentLinks([Required, ItemUriRequired(ItemUriRequiredAttribute.RequiredMode.Document)]string itemUri)
		{
			// This repeats, in code, the rule enforced by the ItemUriRequired attribute, so the
			// method still rejects a non-document URI if it is called without model validation.
			ValidateItemUriToBeDocumentUri(itemUri, nameof(itemUri));

			var links = await GetLinksFromSource(itemUri, null);

			// DocumentLink.Create may return null for a link it cannot map; such links are
			// dropped. If every link is dropped, the answer is 204, not an empty array.
			var result = links?.Select(DocumentLink.Create).Where(x => x != null).ToArray();

			if (result != null && result.Length > 0)
				return Ok(result);

			return NoContent();
		}

		/// <summary>
		/// Get Document Links
		/// </summary>
		/// <param name="itemUri">Folder item uri</param>
		/// <returns>Document Link</returns>
		/// <response code="200">Return DocumentLink[] object</response>
		/// <response code="204">Document Link WCF call return null and/or there is no link</response>
		/// <response code="400">Bad request or bad folder uri parameter value</response>
		/// <response code="401">Unauthorized to access the resource</response>
		/// <response code="403">Forbidden to access the service</response>
		/// <response code="500">Some system error occured in communication with WCF or Mediator</response>
		[ProducesResponseType(typeof(DocumentLink[]), StatusCodes.Status200OK)]
		[ProducesResponseType(StatusCodes.Status204NoContent)]
		[ProducesResponseType(typeof(SDK.ApiErrors.ApiError), StatusCodes.Status400BadRequest)]
		[ProducesResponseType(typeof(SDK.ApiErrors.ApiError), StatusCodes.Status401Unauthorized)]
		[ProducesResponseType(typeof(SDK.ApiErrors.ApiError), StatusCodes.Status403Forbidden)]
		[ProducesResponseType(typeof(SDK.ApiErrors.ApiError), StatusCodes.Status500InternalServerError)]
		[HttpGet("document/to", Name = "GetTargetDocumentLinks")]
		public async Task<ActionResult<DocumentLink[]>> GetTargetDocumentLinks([Required, ItemUriRequired(ItemUriRequiredAttribute.RequiredMode.Folder)]string itemUri)
		{
			ValidateItemUriToBeFolderUri(itemUri, nameof(itemUri));

			var links = await GetLinksFromSource(null, itemUri);

			// Links that fail to map are dropped; an empty result becomes 204.
			var result = links?.Select(DocumentLink.Create).Where(x => x != null).ToArray();

			if (result != null && result.Length > 0)
				return Ok(result);

			return NoContent();
		}

		/// <summary>
		/// Create Document Link
		/// </summary>
		/// <param name="link">Document to Folder Link</param>
		/// <returns>Document Link</returns>
		/// <response code="201">Return DocumentLink object</response>
		/// <response code="400">Bad request or bad link parameter value</response>
		/// <response code="401">Unauthorized to access the resource</response>
		/// <response code="403">Forbidden to access the service</response>
		/// <response code="500">Some system error occured in communication with WCF or WCF returned null as created link</response>
		[ProducesResponseType(typeof(DocumentLink), StatusCodes.Status201Created)]
		[ProducesResponseType(typeof(SDK.ApiErrors.ApiError), StatusCodes.Status400BadRequest)]
		[ProducesResponseType(typeof(SDK.ApiErrors.ApiError), StatusCodes.Status401Unauthorized)]
		[ProducesResponseType(typeof(SDK.ApiErrors.ApiError), StatusCodes.Status403Forbidden)]
		[ProducesResponseType(typeof(SDK.ApiErrors.ApiError), StatusCodes.Status500InternalServerError)]
		[HttpPost("document", Name = "CreateDocumentLink")]
		public async Task<ActionResult<DocumentLink>>	CreateDocumentLink([FromBody] DocumentLink link)
		{
			// A missing or unreadable body reaches here as null and is rejected before any WCF
			// call is made.
			if (link == null)
				throw new ArgumentNullException(nameof(link));

			// Both ends are validated before the create call, so a bad URI never reaches WCF.
			ValidateItemUriToBeDocumentUri(link.SourceDocument, nameof(link.SourceDocument));
			ValidateItemUriToBeFolderUri(link.TargetFolder, nameof(link.TargetFolder));

			var created = await CreateLink(link.SourceDocument, link.TargetFolder, link.Description);

			// A null result means the new id could not be found among the source's links after
			// creation. The details are only in the server log.
			if (created == null)
			{
				var msg = "Creating link end up with error.  Additional details are in server log file. ";

				return StatusCode(StatusCodes.Status500InternalServerError, msg);
			}
			
			// The created link is mapped again from the server copy, so its Id and other fields
			// reflect what WCF stored, not the request body.
			return StatusCode(StatusCodes.Status201Created, DocumentLink.Create(created));
		}
		
		/// <summary>
		/// Delete Document Link
		/// </summary>
		/// <param name="link">Document to Folder Link</param>
		/// <returns>true if deleted</returns>
		/// <response code="200">Document Link deleted</response>
		/// <response code="400">Bad request or bad link parameter value</response>
		/// <response code="401">Unauthorized to access the resource</response>
		/// <response code="403">Forbidden to access the service</response>
		/// <response code="500">Some system error occured in communication with WCF</response>
		[ProducesResponseType(typeof(bool), StatusCodes.Status200OK)]
		[ProducesResponseType(typeof(SDK.ApiErrors.ApiError), StatusCodes.Status400BadRequest)]
		[ProducesResponseType(typeof(SDK.ApiErrors.ApiError), StatusCodes.Status401Unauthorized)]
		[ProducesResponseType(typeof(SDK.ApiErrors.ApiError), StatusCodes.Status403Forbidden)]
		[ProducesResponseType(typeof(SDK.ApiErrors.ApiError), StatusCodes.Status500InternalServerError)]
		[HttpDelete("document", Name = "DeleteDocumentLink")]

		public async Task<ActionResult<bool>> DeleteDocumentLink([FromBody] DocumentLink link)
		{
			if (link == null)
				throw new ArgumentNullException(nameof(link));

			ValidateItemUriToBeDocumentUri(link.SourceDocument, nameof(link.SourceDocument));
			ValidateItemUriToBeFolderUri(link.TargetFolder, nameof(link.TargetFolder));

			// The WCF call returns the id of the removed link. An id of 0 means nothing was
			// removed, which is answered as 200 with false rather than as an error.
			var id = await Task.Run(()=> UnifyWcf.ItemLink_Delete(link.SourceDocument, link.TargetFolder, ItemLinkType.DocumentToFolder));

			// The deleted id is written back onto the request object only to derive the boolean
			// answer.
			link.Id = id;

			return Ok(link.Id != 0);
		}

		/// <summary>
		/// Get Folder Links
		/// </summary>
		/// <param name="itemUri">Item URI upon which Links should be get</param>
		/// <returns>List of Folder Links</returns>
		/// <response code="200">Return FolderLink[] object</response>
		/// <response code="204">Folder Link WCF call return null and/or there is no link</response>
		/// <response code="400">Bad request or bad folder uri parameter value</response>
		/// <response code="401">Unauthorized to access the resource</response>
		/// <response code="403">Forbidden to access the service</response>
		/// <response code="500">Some system error occured in communication with WCF or Mediator</response>
		[ProducesResponseType(typeof(FolderLink[]), StatusCodes.Status200OK)]
		[ProducesResponseType(StatusCodes.Status204NoContent)]
		[ProducesResponseType(typeof(SDK.ApiErrors.ApiError), StatusCodes.Status400BadRequest)]
		[ProducesResponseType(typeof(SDK.ApiErrors.ApiError), StatusCodes.Status401Unauthorized)]
		[ProducesResponseType(typeof(SDK.ApiErrors.ApiError), StatusCodes.Status403Forbidden)]
		[ProducesResponseType(typeof(SDK.ApiErrors.ApiError), StatusCodes.Status500InternalServerError)]
		[HttpGet("folder/from", Name = "GetSourceFolderLinks")]
		public async Task<ActionResult<FolderLink[]>> GetSourceFolderLinks([Required, ItemUriRequired(ItemUriRequiredAttribute.RequiredMode.Folder)]string itemUri)
		{
			// The source of a folder link must be a folder URI.
			ValidateItemUriToBeFolderUri(itemUri, nameof(itemUri));

			var links = await GetLinksFromSource(itemUri, null);

			if (links == null)
				return NoContent();

			// Entries that FolderLink.Create maps to null are removed. For example, 3 links with 1
			// unmappable give an array of 2, while 0 mappable links give 204.
			var result = links.Select(FolderLink.Create).Where(x => x != null).ToArray();

			if (result.Length > 0)
				return Ok(result);

			return NoContent();
		}

		/// <summary>
		/// Get Folder Links
		/// </summary>
		/// <param name="itemUri">Item URI upon which Links should be get</param>
		/// <returns>List of Folder Links</returns>
		/// <response code="200">Return FolderLink[] object</response>
		/// <response code="204">Folder Link WCF call return null and/or there is no link</response>
		/// <response code="400">Bad request or bad folder uri parameter value</response>
		/// <response code="401">Unauthorized to access the resource</response>
		/// <response code="403">Forbidden to access the service</response>
		/// <response code="500">Some system error occured in communication with WCF or Mediator</response>
		[ProducesResponseType(typeof(FolderLink[]), StatusCodes.Status200OK)]
		[ProducesResponseType(StatusCodes.Status204NoContent)]
		[ProducesResponseType(typeof(SDK.ApiErrors.ApiError), StatusCodes.Status400BadRequest)]
		[ProducesResponseType(typeof(SDK.ApiErrors.ApiError), StatusCodes.Status401Unauthorized)]
		[ProducesResponseType(typeof(SDK.ApiErrors.ApiError), StatusCodes.Status403Forbidden)]
		[ProducesResponseType(typeof(SDK.ApiErrors.ApiError), StatusCodes.Status500InternalServerError)]
		[HttpGet("folder/to", Name = "GetTargetFolderLinks")]
		public async Task<ActionResult<FolderLink[]>> GetTargetFolderLinks([Required, ItemUriRequired(ItemUriRequiredAttribute.RequiredMode.Folder)]string itemUri)
		{
			// The target must be a folder URI; document URIs are rejected with 400.
			ValidateItemUriToBeFolderUri(itemUri, nameof(itemUri));

			var links = await GetLinksFromSource(null, itemUri);

			// Null entries from FolderLink.Create are dropped; no remaining entries means 204.
			var result = links?.Select(FolderLink.Create).Where(x => x != null).ToArray();

			if (result != null && result.Length > 0)
				return Ok(result);

			return NoContent();
		}
		
		/// <summary>
		/// Create Folder Link
		/// </summary>
		/// <param name="link">Folder to Folder Link</param>
		/// <returns>A newly created Folder Link</returns>
		/// <response code="201">Return FolderLink object</response>
		/// <response code="400">Bad request or bad link parameter value</response>
		/// <response code="401">Unauthorized to access the resource</response>
		/// <response code="403">Forbidden to access the service</response>
		/// <response code="500">Some system error occured in communication with WCF or WCF returned null as created link</response>
		[ProducesResponseType(typeof(FolderLink), StatusCodes.Status201Created)]
		[ProducesResponseType(typeof(SDK.ApiErrors.ApiError), StatusCodes.Status400BadRequest)]
		[ProducesResponseType(typeof(SDK.ApiErrors.ApiError), StatusCodes.Status401Unauthorized)]
		[ProducesResponseType(typeof(SDK.ApiErrors.ApiError), StatusCodes.Status403Forbidden)]
		[ProducesResponseType(typeof(SDK.ApiErrors.ApiError), StatusCodes.Status500InternalServerError)]
		[HttpPost("folder", Name = "CreateFolderLink")]
		public async Task<ActionResult<FolderLink>>	CreateFolderLink([FromBody] FolderLink link)
		{
			if (link == null)
				throw new ArgumentNullException(nameof(link));

			// Both ends of a folder link must be folder URIs, i.e. without an EID.
			ValidateItemUriToBeFolderUri(link.SourceFolder, nameof(link.SourceFolder));
			ValidateItemUriToBeFolderUri(link.TargetFolder, nameof(link.TargetFolder));

			var created = await CreateLink(link.SourceFolder, link.TargetFolder, link.Description);

			if (created == null)
			{
				var msg = "Creating link end up with error.  Additional details are in server log file. ";

				return StatusCode(StatusCodes.Status500InternalServerError, msg);
			}
			
			// The response body is built from the link read back from WCF, not from the request.
			return StatusCode(StatusCodes.Status201Created, FolderLink.Create(created));
		}
		
		/// <summary>
		/// Delete Folder Link
		/// </summary>
		/// <param name="link">Folder to Folder Link</param>
		/// <returns>true if deleted</returns>
		/// <response code="200">Folder Link deleted</response>
		/// <response code="400">Bad request or bad link parameter value</response>
		/// <response code="401">Unauthorized to access the resource</response>
		/// <response code="403">Forbidden to access the service</response>
		/// <response code="500">Some system error occured in communication with WCF</response>
		[ProducesResponseType(typeof(bool), StatusCodes.Status200OK)]
		[ProducesResponseType(typeof(SDK.ApiErrors.ApiError), StatusCodes.Status400BadRequest)]
		[ProducesResponseType(typeof(SDK.ApiErrors.ApiError), StatusCodes.Status401Unauthorized)]
		[ProducesResponseType(typeof(SDK.ApiErrors.ApiError), StatusCodes.Status403Forbidden)]
		[ProducesResponseType(typeof(SDK.ApiErrors.ApiError), StatusCodes.Status500InternalServerError)]
		[HttpDelete("folder", Name = "DeleteFolderLink")]

		public async Task<ActionResult<bool>> DeleteFolderLink([FromBody] FolderLink link)
		{
			if (link == null)
				throw new ArgumentNullException(nameof(link));

			ValidateItemUriToBeFolderUri(link.SourceFolder, nameof(link.SourceFolder));
			ValidateItemUriToBeFolderUri(link.TargetFolder, nameof(link.TargetFolder));

			// As with document links, an id of 0 yields false and not an error status.
			var id = await Task.Run(()=> UnifyWcf.ItemLink_Delete(link.SourceFolder, link.TargetFolder, ItemLinkType.DocumentToFolder));

			link.Id = id;

			return Ok(link.Id != 0);
		}

		/// <summary>
		/// A folder URI is one that parses as an ItemURI and has no EID. A null or empty value
		/// throws ArgumentNullException before parsing. Any other failure, including a parse error,
		/// ends as an ArgumentException naming the given parameter.
		/// </summary>
		static void ValidateItemUriToBeFolderUri(string itemUri, string ownerOfExceptionParameterName)
		{
			if (string.IsNullOrEmpty(itemUri))
				throw new ArgumentNullException(ownerOfExceptionParameterName);

			try
			{
				var item = new ItemURI(itemUri);

				if (item.HasEid)
					throw new ArgumentException("Item Uri with non zero EID is not Folder URI", ownerOfExceptionParameterName);
			}
			catch (Exception ex) { throw new ArgumentException("Item Uri with non zero EID is not Folder URI", ownerOfExceptionParameterName, ex); }

		}

		/// <summary>
		/// A document URI is the reverse of a folder URI: it must parse as an ItemURI and carry an
		/// EID. Null, empty and unparsable values are handled the same way as in
		/// ValidateItemUriToBeFolderUri.
		/// </summary>
		static void ValidateItemUriToBeDocumentUri(string itemUri, string ownerOfExceptionParameterName)
		{
			if (string.IsNullOrEmpty(itemUri))
				throw new ArgumentNullException(ownerOfExceptionParameterName);

			try
			{
				var item = new ItemURI(itemUri);

				if (!item.HasEid)
					throw new ArgumentException("Item Uri with zero EID is not Document URI", ownerOfExceptionParameterName);
			}
			catch (Exception ex) { throw new ArgumentException("Item Uri with zero EID is not Document URI", ownerOfExceptionParameterName, ex); }
			
		}
		
		/// <summary>
		/// Collects links leaving sourceUri and links arriving at targetUri into one list. A null
		/// or empty URI skips its query, so passing neither returns an empty list rather than null.
		/// Passing both concatenates the two results without removing duplicates. Each WCF call
		/// runs on a pool thread via Task.Run.
		/// </summary>
		async Task<List<ItemLink>> GetLinksFromSource(string sourceUri = null, string targetUri = null)
		{
			List<ItemLink> result = new List<ItemLink>();

			if (!string.IsNullOrEmpty(sourceUri))
			{
				result.AddRange(await Task.Run(() => UnifyWcf.ItemLink_GetLinksFromSource(sourceUri)));
			}
			
			if (!string.IsNullOrEmpty(targetUri))
			{
				result.AddRange(await Task.Run(() => UnifyWcf.ItemLink_GetLinksToTarget(targetUri)));
			}

			return result;
		}

		/// <summary>
		/// Creates the link, then reads every link leaving sourceUri and returns the one whose Id
		/// matches the id returned by the create call. If none matches, the result is null and the
		/// callers answer 500. If more than one matches, SingleOrDefault throws.
		/// </summary>
		async Task<ItemLink> CreateLink(string sourceUri, string targetUri, string description)
		{
			var id = await Task.Run(() => UnifyWcf.ItemLink_Create(sourceUri, targetUri, ItemLinkType.DocumentToFolder, description));

			// The link is read back because the create call only yields an id, while the response
			// must carry the full link.
			List<ItemLink> links = await Task.Run(() => UnifyWcf.ItemLink_GetLinksFromSource(sourceUri));

			return links.SingleOrDefault(x => x.Id == id);
		}
	}
}
