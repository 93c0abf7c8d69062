/*
 * Exposes read, create, modify and delete of notes on a single item as HTTP endpoints under one
 * versioned route. Every action takes the target item's URI from the query string, logs its
 * inputs, passes them straight to the injected IUnifyWcf service and wraps the service's result in
 * an HTTP response. The controller keeps no state between requests beyond the logger and the
 * service it receives through its constructor. Only GetNotes adds logic of its own, by filling in
 * default paging values before calling the service.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using inPoint.Core.API.Shared;
using inPoint.Core.SDK.ApiErrors;
using inPoint.Core.SDK.Shared;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Nornenia.API;
using Nornenia.Unify.WCF;
using Nornenia.Unify.Common;

using static inPoint.Core.SDK.Shared.LoggingEvents;
using static Nornenia.Unify.Common.Extensions;

namespace inPoint.Core.API.Notes
{
    /// <summary>
    /// Each action is told apart only by its HTTP verb on this one route. Because of ApiController,
    /// a request that fails model validation, such as a missing Required parameter or an itemUri
    /// rejected by ItemUriRequired, gets a 400 response before the action body runs.
    /// </summary>
    [Route("api/v{version:apiVersion}/notes")]
    [Produces("application/json")]
    [ApiController]
    [ApiAuthorize]
    public class NotesController : Controller
    {
        private readonly ILogger _logger;
        /// <summary>
        /// Backend service that holds the note data; every action delegates its work to it.
        /// </summary>
        private readonly IUnifyWcf _unifyWcf;

        public NotesController(
            ILogger<NotesController> logger,
            IUnifyWcf unifyWCF)
        {
            _logger = logger;
            _unifyWcf = unifyWCF;
        }


        /// <summary>
        /// Get notes for item
        /// </summary>
        /// <param name="itemUri">The item uri</param>
        /// <param name="commentId">commentId</param>
        /// <param name="dataQueryOptions">Paging options can be sent as separate parameters or inside DataQuery model, using dot style in ASP.NET Core MVC model binder [FromQuery(Name = "FiltersOptions.IdsToQuery")]</param>
        /// <response code="400">Bad request</response>
        [HttpGet(Name = "GetNotes")]
        [ProducesResponseType(typeof(List<UserNote>), 200)]
        [ProducesResponseType(typeof(ApiError), 401)]
        [ProducesResponseType(typeof(ApiError), 403)]
        [ProducesResponseType(typeof(ApiError), 400)]
        [ProducesResponseType(typeof(ApiError), 500)]
        // GET api/v1/notes?itemUri=123
        public IActionResult GetNotes(
            [Required]
                [FromQuery]
                [ItemUriRequired(ItemUriRequiredAttribute.RequiredMode.Valid)]
                string itemUri,
            [FromQuery]
                int? commentId,

                DataQueryPagingOptions dataQueryOptions
            )
        {
            _logger.LogInformation(LoggingEvents.ControllerFunctionStarted, "GetNotes itemUri: {ItemUri}, commentId: {CommentId}, dataQueryOptions: {DataQueryOptions}", itemUri.ToStringEx(), commentId.ToStringEx(), dataQueryOptions.ToStringEx());

            // Page size defaults to 10 and page number to 0 when the caller sends no paging
            // values.
            int pagenSize = 10, pageNum = 0;
            // Each paging value falls back on its own. Example: PageSize=25 with no PageNum gives
            // size 25 and page 0, and PageNum=2 alone gives size 10 and page 2.
            if (dataQueryOptions?.PageNum != null || dataQueryOptions?.PageSize != null)
            {
                pagenSize = dataQueryOptions?.PageSize ?? 10;
                pageNum = dataQueryOptions?.PageNum ?? 0;
            }

            // commentId is passed through as given, null included. The service decides how it
            // narrows the result.
            var result = _unifyWcf.ItemNotes_Read(itemUri, commentId, pagenSize, pageNum);

            // Returns 200 with whatever the service returned, including an empty list.
            return Ok(result);
        }

        /// <summary>
        /// Create note
        /// </summary>
        /// <param name="itemUri">The item uri</param>
        /// <param name="userNote">Content</param>
        /// <response code="400">Bad request</response>
        [HttpPost(Name = "CreateNote")]
        [ProducesResponseType(typeof(UserNote), 201)]
        [ProducesResponseType(typeof(ApiError), 401)]
        [ProducesResponseType(typeof(ApiError), 403)]
        [ProducesResponseType(typeof(ApiError), 400)]
        [ProducesResponseType(typeof(ApiError), 500)]
        // POST api/v1/notes?itemUri=123
        [Consumes("application/json")]
        public IActionResult CreateNote(
            [Required]
                [FromQuery]
                [ItemUriRequired(ItemUriRequiredAttribute.RequiredMode.Valid)]
                string itemUri,
            [Required]
                [FromBody]
                UserNote userNote
            )
        {
            // InsertItem marks this log entry as a create, which keeps it apart from the read,
            // update and delete entries.
            _logger.LogInformation(LoggingEvents.InsertItem, "CreateNote itemUri: {ItemUri}, userNote: {UserNote}", itemUri.ToStringEx(), userNote.ToStringEx());

            var result = _unifyWcf.ItemNotes_Create(itemUri, userNote);

            // Returns 201 with the note that the service returns, but sets no Location header.
            return StatusCode(StatusCodes.Status201Created, result);
        }

        /// <summary>
        /// Modify note
        /// </summary>
        /// <param name="itemUri">The item uri</param>
        /// <param name="userNote">Content</param>
        /// <response code="400">Bad request</response>
        [HttpPatch(Name = "ModifyNote")]
        [ProducesResponseType(typeof(UserNote), 201)]
        [ProducesResponseType(typeof(ApiError), 401)]
        [ProducesResponseType(typeof(ApiError), 403)]
        [ProducesResponseType(typeof(ApiError), 400)]
        [ProducesResponseType(typeof(ApiError), 500)]
        // PATCH api/v1/notes?itemUri=123
        [Consumes("application/json")]
        public IActionResult ModifyNote(
            [Required]
                [FromQuery]
                [ItemUriRequired(ItemUriRequiredAttribute.RequiredMode.Valid)]
                string itemUri,
            [Required]
                [FromBody]
                UserNote userNote
            )
        {
            // The whole body goes to the service unchanged. Which stored note it replaces depends
            // on the fields the service reads from userNote.
            _logger.LogInformation(LoggingEvents.UpdateItem, "ModifyNote itemUri: {ItemUri}, userNote: {UserNote}", itemUri.ToStringEx(), userNote.ToStringEx());

            var result = _unifyWcf.ItemNotes_Modify(itemUri, userNote);

            // Replies with 201, the same status CreateNote uses and the one declared on this
            // action.
            return StatusCode(StatusCodes.Status201Created, result);
        }

        /// <summary>
        /// Delete note by CommentId
        /// </summary>
        /// <param name="itemUri">The item uri</param>
        /// <param name="commentId">commentId</param>
        /// <response code="400">Bad request</response>
        [HttpDelete(Name = "DeleteNote")]
        [ProducesResponseType(typeof(bool), 200)]
        [ProducesResponseType(typeof(ApiError), 401)]
        [ProducesResponseType(typeof(ApiError), 403)]
        [ProducesResponseType(typeof(ApiError), 400)]
        [ProducesResponseType(typeof(ApiError), 500)]
        // DELETE api/v1/notes?itemUri=123
        public IActionResult DeleteNote(
            [Required]
                [FromQuery]
                [ItemUriRequired(ItemUriRequiredAttribute.RequiredMode.Valid)]
                string itemUri,
            [Required]
                [FromQuery]
                int commentId)
        {
            // Unlike GetNotes, this action needs commentId, so one request deletes exactly one
            // note.
            _logger.LogInformation(LoggingEvents.DeleteItem, "DeleteNote itemUri: {ItemUri}, commentId: {CommentId}", itemUri.ToStringEx(), commentId.ToStringEx());

            var result = _unifyWcf.ItemNotes_Delete(itemUri, commentId);

            // Returns 200 with the service's boolean result, so the outcome of the delete is read
            // from the body and not from the status code.
            return Ok(result);
        }
    }
}
