/*
 * Serves reminders over HTTP: read one by id or all for an item URI, create one, and delete one or
 * all for an item URI. Each handler logs the call, checks its input and checks the current user's
 * view right on the linked document or folder through the Nornenia WCF service. Reminders are read
 * and written through the Unify WCF service. Failures are raised as ApiException with a status
 * code, and some not-found cases return a plain 404 instead. Every reminder body is built by
 * CreateReminderResult, which can add HATEOAS links and fill in missing display names with extra
 * user or group lookups.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using inPoint.Core.API.Shared;
using inPoint.Core.SDK.ApiErrors;
using inPoint.Core.SDK.Shared;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Nornenia.API;
using Nornenia.Security;
using Nornenia.Unify.Common;
using Nornenia.Unify.WCF;
using Nornenia.WCF;
using Extensions = inPoint.Core.SDK.Shared.Extensions;
using DocumentRights = Nornenia.Security.DocumentRights;

namespace inPoint.Core.API.Reminders
{
    /// <summary>
    /// The route carries an API version segment, and ApiAuthorize applies to every action in this
    /// controller.
    /// </summary>
    [Route("api/v{version:apiVersion}/reminders")]
    [Produces("application/json")]
    [ApiAuthorize]
    [ApiController]
    public class RemindersController : Controller
    {
        /// <summary>
        /// These are injected per controller instance. _currentUser gives the Name used in every
        /// rights check and the Id used as creator, modifier and query filter.
        /// </summary>
        private readonly ILogger _logger;
        private readonly IUnifyWcf _unifyWCF;
        private readonly INorneniaWCF _norneniaWCF;
        private readonly IPrincipalInfo _currentUser;

        public RemindersController(ILogger<RemindersController> logger, IUnifyWcf unifyWCF, INorneniaWCF norneniaWCF, IPrincipalInfo currentUser)
        {
            _logger = logger;
            _unifyWCF = unifyWCF;
            _norneniaWCF = norneniaWCF;
            _currentUser = currentUser;
        }

        /// <summary>
        /// Retrieves a reminder for a given id
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [HttpGet("{id}", Name = "GetReminderById")]
        [ProducesResponseType(typeof(ReminderResultDTO), 200)]
        [ProducesResponseType(typeof(ApiError), 400)]
        [ProducesResponseType(typeof(ApiError), 401)]
        [ProducesResponseType(typeof(ApiError), 403)]
        [ProducesResponseType(typeof(ApiError), 404)]
        [ProducesResponseType(typeof(ApiError), 500)]
        public IActionResult GetReminderById([Required]int id, [FromHeader(Name = "Accept")] string accept, DataQueryOptions dataQueryOptions)
        {
            Extensions.LogInformation(_logger, LoggingEvents.Get, "Get reminder '{Id}'", id);

            // Ids must be positive, so zero or a negative id is rejected with 400 before any
            // service call.
            if (id <= 0)
            {
                throw new ApiException(LoggingEvents.BadRequest, 400, $"Invalid id: '{id}'");
            }

            var result = _unifyWCF.GetReminder(id);

            // Here a missing reminder gives a plain 404 with no ApiError body.
            if (result == null)
            {
                return NotFound();
            }

            // The check depends on what the reminder is attached to. A document needs
            // DocumentRights.View on ShortUrl and a folder needs FolderRights.View on
            // ShortItemUrl. A reminder that is neither skips both checks and is returned.
            if (result.IsDocument)
            {
                if (
                    !_norneniaWCF.IsDocumentOperationAllowed(_currentUser.Name, DocumentRights.View, result.ItemURI.ShortUrl,
                        new List<NameValue>()))
                {
                    throw new ApiException(LoggingEvents.Forbidden, 403, "Not authorized to view.");
                }
            }else
            {
                if (result.IsFolder)
                {
                    if (!_norneniaWCF.IsItemOperationAllowed(_currentUser.Name, FolderRights.View, result.ItemURI.ShortItemUrl,
                        new List<NameValue>()))
                    {
                        throw new ApiException(LoggingEvents.Forbidden, 403, "Not authorized to view.");
                    }
                }
            }

            // Links are added only when the Accept header has the HATEOAS suffix, and display
            // names only when the query options ask for additional fields.
            return Ok(CreateReminderResult(result, Hateoas.HasHateoasSuffix(accept), dataQueryOptions.IncludeAdditionalFields()));
        }

        /// <summary>
        /// Retrieves reminders for a given itemURI
        /// </summary>
        /// <param name="itemUri"></param>
        /// <param name="accept"></param>
        /// <param name="dataQueryOptions"></param>
        /// <returns></returns>
        [HttpGet(Name = "GetRemindersByItemUri")]
        [ProducesResponseType(typeof(List<ReminderResultDTO>), 200)]
        [ProducesResponseType(typeof(ApiError), 400)]
        [ProducesResponseType(typeof(ApiError), 401)]
        [ProducesResponseType(typeof(ApiError), 403)]
        [ProducesResponseType(typeof(ApiError), 404)]
        [ProducesResponseType(typeof(ApiError), 500)]
        public IActionResult GetRemindersByItemUri([ItemUriRequired][Required] string itemUri, [FromHeader(Name = "Accept")] string accept, DataQueryOptions dataQueryOptions)
        {
            Extensions.LogInformation(_logger, LoggingEvents.Get, "Get reminders for itemUri '{ItemUri}'", itemUri.ToStringEx());

            // The string is parsed only to pick the rights check: a URI with an Eid is checked as
            // a document, anything else as a folder item. Unlike GetReminderById, there is no case
            // here that skips the check.
            var uri = new ItemURI(itemUri);

            if (uri.HasEid)
            {

                if (!_norneniaWCF.IsDocumentOperationAllowed(_currentUser.Name, DocumentRights.View, uri.ShortUrl,
                    new List<NameValue>()))
                {
                    throw new ApiException(LoggingEvents.Forbidden, 403, "Not authorized to view.");
                }
            }else
            {
                if (!_norneniaWCF.IsItemOperationAllowed(_currentUser.Name, FolderRights.View, uri.ShortItemUrl,
                    new List<NameValue>()))
                {
                    throw new ApiException(LoggingEvents.Forbidden, 403, "Not authorized to view.");
                }
            }

            // The flags are OR-combined so the returned reminders carry recipient, creator and
            // last-modified details for CreateReminderResult to use.
            var options = Reminder.FillOptions.RecipientDetails | Reminder.FillOptions.CreatorDetails | Reminder.FillOptions.LastModifiedDetails;

            // The current user's id fills both of the first two arguments, together with
            // DateTime.Now. The delete-by-URI path passes null and DateTime.MinValue instead. The
            // raw itemUri string is passed, not the parsed ItemURI.
            var results = _unifyWCF.GetReminders(_currentUser.Id, _currentUser.Id, null, DateTime.Now, itemUri, false, options);

            // A null result and an empty list both become 404, so this endpoint never returns an
            // empty array.
            if (results == null || results.Count == 0)
            {
                return NotFound();
            }

            // The Accept header and the query options are evaluated again for each reminder.
            // ToList builds the whole list before it is serialised.
            return Ok(results.Select(p => CreateReminderResult(p, Hateoas.HasHateoasSuffix(accept), dataQueryOptions.IncludeAdditionalFields())).ToList());
        }

        /// <summary>
        /// Creates a new reminder
        /// </summary>
        /// <param name="request"></param>
        /// <param name="accept"></param>
        /// <param name="dataQueryOptions"></param>
        /// <returns></returns>
        [HttpPost(Name = "CreateReminder")]
        [ProducesResponseType(typeof(ReminderResultDTO), 201)]
        [ProducesResponseType(typeof(ApiError), 400)]
        [ProducesResponseType(typeof(ApiError), 401)]
        [ProducesResponseType(typeof(ApiError), 403)]
        [ProducesResponseType(typeof(ApiError), 500)]
        public IActionResult CreateReminder([FromBody][Required]ReminderRequestDTO request, [FromHeader(Name = "Accept")] string accept, DataQueryOptions dataQueryOptions)
        {
            Extensions.LogInformation(_logger, LoggingEvents.Post, "Create reminder '{Request}'", request.ToStringEx());

            //reminder can be for group or a user but no both
            if ((request.RecipientGroupId == null && request.RecipientUserId==null) ||
                (request.RecipientGroupId != null && request.RecipientUserId!=null))
            {
                // Exactly one recipient must be given. User 5 with no group passes. Neither set,
                // or both set (user 5 and group 2), fails here with 400.
                throw new ApiException(LoggingEvents.BadRequest, 400, "Set recipientUserId or recipientGroupId");
            }

            // One timestamp and one user id are reused, so a new reminder's creation and
            // last-modified fields match exactly.
            var dtn = DateTime.Now;
            var creatorId = _currentUser.Id;

            // A null IsMail is stored as false. The other request fields are copied as given, with
            // no check here on the date, the priority or the item URI.
            var newReminder = new Reminder
            {
                CreationDate = dtn,
                CreatorID = creatorId,

                LastModifiedDate = dtn,
                LastModifiedUserId = creatorId,

                ReminderDate = request.ReminderDate,
                ItemUri = request.ItemUri,
                Reason = request.Reason,
                RecipientUserId = request.RecipientUserId,
                RecipientGroupId = request.RecipientGroupId,
                IsCheckedMail = request.IsMail ?? false,
                Priority = request.Priority,
            };

            var id = _unifyWCF.CreateUpdateReminder(newReminder);

            // The service reports a refused create as -1, which becomes 403. Any other id is read
            // back, so the response shows what was stored rather than the request.
            if (id == -1)
            {
                throw new ApiException(LoggingEvents.Forbidden, 403, "Not authorized to create.");
            }

            var createdReminder = _unifyWCF.GetReminder(id);

            // If the reminder cannot be read back after a create that returned an id, the caller
            // gets 404 even though the create call returned.
            if (createdReminder == null)
            {
                throw new ApiException(LoggingEvents.Get, 404, "Resource not found");
            }

            var rr = CreateReminderResult(createdReminder, Hateoas.HasHateoasSuffix(accept), dataQueryOptions.IncludeAdditionalFields());

            // The response is 201 with the body but with no Location header.
            return StatusCode(StatusCodes.Status201Created, rr);
        }

        /// <summary>
        /// Deletes a reminder with the specified id
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [HttpDelete("{id}", Name = "DeleteReminderById")]
        [ProducesResponseType(typeof(bool), 200)]
        [ProducesResponseType(typeof(ApiError), 400)]
        [ProducesResponseType(typeof(ApiError), 401)]
        [ProducesResponseType(typeof(ApiError), 403)]
        [ProducesResponseType(typeof(ApiError), 404)]
        [ProducesResponseType(typeof(ApiError), 500)]
        public IActionResult DeleteReminderById([Required]int id)
        {
            Extensions.LogInformation(_logger, LoggingEvents.Delete, "Delete reminder '{Id}'", id);

            if (id <= 0)
            {
                throw new ApiException(LoggingEvents.BadRequest, 400, $"Invalid id: '{id}'");
            }

            var reminder = _unifyWCF.GetReminder(id);

            if (reminder == null)
            {
                // Unlike GetReminderById, a missing reminder throws here, so the 404 carries an
                // ApiError body.
                throw new ApiException(LoggingEvents.Get, 404, "Resource not found.");
            }

            // Deletion is guarded by the same view-right checks as GetReminderById, and a reminder
            // attached to neither a document nor a folder passes unchecked.
            if (reminder.IsDocument)
            {
                if (
                    !_norneniaWCF.IsDocumentOperationAllowed(_currentUser.Name, DocumentRights.View, reminder.ItemURI.ShortUrl,
                        new List<NameValue>()))
                {
                    throw new ApiException(LoggingEvents.Forbidden, 403, "Not authorized to view.");
                }
            }else
            {
                if (reminder.IsFolder)
                {
                    if (!_norneniaWCF.IsItemOperationAllowed(_currentUser.Name, FolderRights.View, reminder.ItemURI.ShortItemUrl,
                        new List<NameValue>()))
                    {
                        throw new ApiException(LoggingEvents.Forbidden, 403, "Not authorized to view.");
                    }
                }
            }

            // This test runs after the rights check, so a caller without rights gets 403 before
            // learning that the reminder is linked to the calendar or task modules.
            if (reminder.IsCheckedCalendar || reminder.IsCheckedTask)
            {
                throw new ApiException(LoggingEvents.BadRequest, 400, $"Cannot delete reminders connected to other modules");
            }

            // Both delete paths pass true as the second argument to DeleteReminder.
            _unifyWCF.DeleteReminder(id, true);

            return Ok(true);

        }

        /// <summary>
        /// Deletes all reminders for an itemUri
        /// </summary>
        /// <param name="itemUri"></param>
        /// <returns></returns>
        [HttpDelete(Name = "DeleteRemindersByItemUri")]
        [ProducesResponseType(typeof(bool), 200)]
        [ProducesResponseType(typeof(ApiError), 400)]
        [ProducesResponseType(typeof(ApiError), 401)]
        [ProducesResponseType(typeof(ApiError), 403)]
        [ProducesResponseType(typeof(ApiError), 404)]
        [ProducesResponseType(typeof(ApiError), 500)]
        public IActionResult DeleteRemindersByItemUri([ItemUriRequired][Required] string itemUri)
        {
            Extensions.LogInformation(_logger, LoggingEvents.Delete, "Delete reminders for itemUri '{ItemUri}'", itemUri.ToStringEx());

            // As in GetRemindersByItemUri, the parsed URI only picks between the document check
            // and the folder check before any reminder is read.
            var uri = new ItemURI(itemUri);

            if (uri.HasEid)
            {

                if (!_norneniaWCF.IsDocumentOperationAllowed(_currentUser.Name, DocumentRights.View, uri.ShortUrl,
                    new List<NameValue>()))
                {
                    throw new ApiException(LoggingEvents.Forbidden, 403, "Not authorized to view.");
                }
            }else
            {
                if (!_norneniaWCF.IsItemOperationAllowed(_currentUser.Name, FolderRights.View, uri.ShortItemUrl,
                    new List<NameValue>()))
                {
                    throw new ApiException(LoggingEvents.Forbidden, 403, "Not authorized to view.");
                }
            }

            // Unlike the read path, this passes null as the second filter and DateTime.MinValue as
            // the date. Only common properties are filled, because the loop reads just the flags
            // and ids.
            var results = _unifyWCF.GetReminders(_currentUser.Id, null, null, DateTime.MinValue, itemUri, false, Reminder.FillOptions.CommonProperties);

            if (results == null || results.Count == 0)
            {
                return NotFound();
            }

            // Linked reminders are logged and skipped instead of failing the request. The call
            // therefore returns true even when some or all reminders were left in place.
            foreach(var r in results)
            {
                if(r.IsCheckedCalendar || r.IsCheckedTask)
                {
                    _logger.LogWarning("user {User} attempted to delete reminder {ReminderId} connected to other modules", _currentUser, r.ReminderID);
                }else
                {
                    _unifyWCF.DeleteReminder(r.ReminderID ?? default, true);
                }
            }

            return Ok(true);
        }

        /// <summary>
        /// Builds the response DTO from a reminder, with links built from the controller's Url
        /// helper and the DTO's Id. With additionalFields set, any display names the reminder
        /// already holds are kept, and each missing one is resolved separately.
        /// </summary>
        private ReminderResultDTO CreateReminderResult(Reminder reminder, bool links, bool additionalFields)
        {
            var newReminder = new ReminderResultDTO(reminder);

            if (links)
            {
                newReminder.Links = Hateoas.GetReminderLinks(Url, newReminder.Id);
            }

            if (additionalFields)
            {
                newReminder.CreatorDisplayName = reminder.CreatorUserDisplayName;
                newReminder.ModifiedDisplayName = reminder.LastModifiedUserDisplayName;
                newReminder.RecipientDisplayName = reminder.RecipientDisplayName;

                if (newReminder.CreatorDisplayName == null)
                {
                    // If the current user is the creator, their own display name is used and no
                    // service call is made. Otherwise the creator is looked up by id.
                    if(_currentUser.Id == newReminder.CreatorId)
                    {
                        newReminder.CreatorDisplayName = _currentUser.DisplayName;
                    }else
                    {
                        // Each lookup is a separate WCF call, so a list response can make up to
                        // three calls per reminder.
                        newReminder.CreatorDisplayName = _norneniaWCF.UserGetById(newReminder.CreatorId).DisplayName;
                    }
                }

                if (newReminder.ModifiedDisplayName == null)
                {
                    if(_currentUser.Id == newReminder.ModifiedId)
                    {
                        newReminder.ModifiedDisplayName = _currentUser.DisplayName;
                    }else
                    {
                        newReminder.ModifiedDisplayName = _norneniaWCF.UserGetById(newReminder.ModifiedId).DisplayName;
                    }
                }

                if(newReminder.RecipientDisplayName == null)
                {
                    // A user recipient takes priority over a group. If neither id is set,
                    // RecipientDisplayName stays null.
                    if (newReminder.RecipientUserId.HasValue)
                    {
                        newReminder.RecipientDisplayName = _norneniaWCF.UserGetById(newReminder.RecipientUserId.Value).DisplayName;                      
                    }else
                    if (newReminder.RecipientGroupId.HasValue)
                    {
                        newReminder.RecipientDisplayName = _norneniaWCF.GroupGetById(newReminder.RecipientGroupId.Value).DisplayName;
                    }
                }
            }

            return newReminder;
        }
    }
}
