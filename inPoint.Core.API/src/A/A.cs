/*
 * Turns a single document or element share into an iCalendar event, defines an argument exception
 * for the admin API, and exposes admin endpoints that create, patch and read groups.
 * ShareCalendarItem wraps one share record, and its properties read the element share first and
 * fall back to the document share. TryCreateEvent combines those properties with text templates
 * chosen by whether the share's creator is the current user. GroupsController creates a group,
 * then finds it again by searching on its name and tenant. Patching reads, applies, updates and
 * re-reads the group inside one database transaction, which is committed only when every step
 * succeeds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration.Install;
using System.Linq;
using System.Net.Http;
using System.ServiceModel;
using System.ServiceProcess;
using System.Threading;
using Firewall;
using Ical.Net.CalendarComponents;
using Ical.Net.DataTypes;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.JsonPatch;
using Microsoft.AspNetCore.JsonPatch.Operations;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ApplicationParts;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.AspNetCore.Razor.Runtime.TagHelpers;
using Microsoft.AspNetCore.Server.HttpSys;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using Nornenia.API;
using Nornenia.Archive.API;
using Nornenia.Common;
using Nornenia.Unify.Common;
using System.ServiceModel.Dispatcher;
using System.Text.Encodings.Web;
using inPoint.Core.API.Calendar;
using Ical.Net;
using Ical.Net.Serialization;
using System.ComponentModel.DataAnnotations;
using inPoint.Core.AdminAPI.Shared;
using inPoint.Core.SDK.ApiErrors;
using inPoint.Core.SDK.Shared;
using Nornenia.DB; using static Nornenia.DB.DBAccess;
using Nornenia.Unify.WCF;
using Nornenia.WCF;
using workplace.server.usermodule;
using System.Data;
namespace A
{
    /// <summary>
    /// Calendar view of one share; each public constructor sets exactly one of the two share
    /// fields, so the other stays null for the life of the instance.
    /// </summary>
    class ShareCalendarItem : ShareCalendarItemBase
    {
        /// <summary>
        /// Null when the instance was built from an element share; in that case the element share
        /// supplies all share data.
        /// </summary>
        private readonly DocumentWithShareInfo _documentShare;
        private readonly ElementWithShareInfo _elementShare;
        private readonly bool _my;
        private readonly CalendarConfig _config;

        /// <summary>
        /// The private constructor and the base constructor run before this null check, so base
        /// setup happens even when the argument is rejected.
        /// </summary>
        public ShareCalendarItem(DocumentWithShareInfo documentShare, bool my, CalendarConfig config, ShareCalendarItemProvider provider, Func<string, Uri> getUriFromItemUri, Func<string, Uri> getAlternateUri, ILogger logger) : this(my, config, provider, getUriFromItemUri, getAlternateUri, logger)
        {
            DocumentWithShareInfo share = documentShare;
            if (documentShare == null)
            {
                throw new ArgumentNullException(c8db280583fd7d850a757dd1fd6227327.c228c8763204645ab222869cbc4cd9275(29406));
            }

            _documentShare = share;
        }

        public ShareCalendarItem(ElementWithShareInfo elementShare, bool my, CalendarConfig config, ShareCalendarItemProvider provider, Func<string, Uri> getUriFromItemUri, Func<string, Uri> getAlternateUri, ILogger logger) : this(my, config, provider, getUriFromItemUri, getAlternateUri, logger)
        {
            ElementWithShareInfo share = elementShare;
            if (elementShare == null)
            {
                throw new ArgumentNullException(c8db280583fd7d850a757dd1fd6227327.c228c8763204645ab222869cbc4cd9275(29423));
            }

            _elementShare = share;
        }

        /// <summary>
        /// Holds the state shared by both public constructors; it is private, so no instance exists
        /// without a share.
        /// </summary>
        private ShareCalendarItem(bool my, CalendarConfig config, ShareCalendarItemProvider provider, Func<string, Uri> getUriFromItemUri, Func<string, Uri> getAlternateUri, ILogger logger) : base(provider, getUriFromItemUri, getAlternateUri, logger)
        {
            _my = my;
            _config = config;
        }

        /// <summary>
        /// Checks cancellation once, before any work, so a cancelled token never yields a partial
        /// event. This needs SharedUntil to have a value, because End reads SharedUntil.Value,
        /// which throws InvalidOperationException when the share has no end.
        /// </summary>
        public override CalendarEvent TryCreateEvent(CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            CalendarEvent calendarEvent = new CalendarEvent();
            // The Uid is a fixed prefix plus the item URI, so the same item gives the same Uid
            // each time the calendar is rebuilt.
            calendarEvent.Uid = c8db280583fd7d850a757dd1fd6227327.c228c8763204645ab222869cbc4cd9275(29375) + ItemUri;
            calendarEvent.Url = _getUriFromItemUri.Invoke(ItemUri);
            // The organizer's name and mailto address come from base helpers keyed by the share's
            // creator id.
            calendarEvent.Organizer = new Organizer()
            {
                CommonName = GetUserDetailsById(CreatorId).FullName,
                Value = GetUserMailtoUri(CreatorId)
            };
            calendarEvent.Transparency = c8db280583fd7d850a757dd1fd6227327.c228c8763204645ab222869cbc4cd9275(29062);
            calendarEvent.Priority = GetPriority(ReminderPriority.None);
            // GetShareTemplates is called once per field. When the config or the chosen template
            // set is null, the null carries through ApplyPlaceholders and the field is left null.
            calendarEvent.Location = ApplyPlaceholders(GetShareTemplates()?.Location);
            calendarEvent.Summary = ApplyPlaceholders(GetShareTemplates()?.Summary);
            calendarEvent.Description = ApplyPlaceholders(GetShareTemplates()?.Description);
            // The stamp and the start both use the share's creation time, so the event runs from
            // the moment of sharing until the share ends.
            calendarEvent.DtStamp = new CalDateTime(CreatedOn);
            calendarEvent.Start = new CalDateTime(CreatedOn);
            calendarEvent.End = new CalDateTime(SharedUntil.Value);
            return calendarEvent;
        }

        public DocumentWithShareInfo DocShare
        {
            get
            {
                return _documentShare;
            }
        }

        public ElementWithShareInfo EleShare
        {
            get
            {
                return _elementShare;
            }
        }

        public bool My
        {
            get
            {
                return _my;
            }
        }

        public CalendarConfig Config
        {
            get
            {
                return _config;
            }
        }

        /// <summary>
        /// The element share takes precedence. Its Element is dereferenced directly, while a null
        /// Document on a document share gives a null URI.
        /// </summary>
        public string ItemUri
        {
            get
            {
                if (EleShare != null)
                {
                    return EleShare.Element.ItemUri;
                }

                return DocShare.Document?.ItemUri;
            }
        }

        /// <summary>
        /// Uses the same precedence as ItemUri, so all derived values describe the same share.
        /// </summary>
        private HierarchyItemShareInfo ShareInfo
        {
            get
            {
                if (EleShare != null)
                {
                    return EleShare.ShareInfo;
                }

                return DocShare.ShareInfo;
            }
        }

        public string SharedName
        {
            get
            {
                return ShareInfo?.SharedName;
            }
        }

        /// <summary>
        /// A stored end on the last day of DateTime's range, at any time of that day, means no end
        /// and gives null. Any other end is returned with its time of day, not just its date. For
        /// example, 14:00 on some day returns 14:00 on that day, not midnight.
        /// </summary>
        public DateTime? SharedUntil
        {
            get
            {
                HierarchyItemShareInfo shareInfo = ShareInfo;
                DateTime? sharedUntilDate;
                if (shareInfo == null)
                {
                    sharedUntilDate = default(DateTime?);
                }
                else
                {
                    sharedUntilDate = new DateTime?(shareInfo.SharedUntil.Date);
                }

                DateTime maxDate = DateTime.MaxValue.Date;
                if (sharedUntilDate.HasValue && sharedUntilDate.GetValueOrDefault() == maxDate)
                {
                    return default(DateTime?);
                }

                HierarchyItemShareInfo hierarchyItemShareInfo = ShareInfo;
                if (hierarchyItemShareInfo == null)
                {
                    return default(DateTime?);
                }

                return new DateTime?(hierarchyItemShareInfo.SharedUntil);
            }
        }

        /// <summary>
        /// Unlike SharedName, this reads ShareInfo without a null check, so it throws when the
        /// share carries no share info.
        /// </summary>
        public DateTime CreatedOn
        {
            get
            {
                return ShareInfo.CreatedOn;
            }
        }

        public int CreatorId
        {
            get
            {
                return ShareInfo.CreatorId;
            }
        }

        /// <summary>
        /// Shares the current user created use the MyShare templates. Shares anyone else created
        /// use the Share templates. A null config gives null for either.
        /// </summary>
        private CalendarConfigShareTemplates GetShareTemplates()
        {
            if (CreatorId != Env.CurrentUser.Id)
            {
                return Config?.Share;
            }

            return Config?.MyShare;
        }

        /// <summary>
        /// Replaces two placeholder tokens, one with the shared name and one with the item's
        /// breadcrumb. When SharedName is null, String.Replace removes its token instead of
        /// failing, and a null template returns null.
        /// </summary>
        private string ApplyPlaceholders(string template)
        {
            string result = template;
            result = result?.Replace(c8db280583fd7d850a757dd1fd6227327.c228c8763204645ab222869cbc4cd9275(26455), SharedName);
            result = result?.Replace(c8db280583fd7d850a757dd1fd6227327.c228c8763204645ab222869cbc4cd9275(29034), GetBreadcrumb(ItemUri));
            return result;
        }

        /// <summary>
        /// Gives a short description of the share, built from its name and end date, each formatted
        /// by FormatValue.
        /// </summary>
        public override string ToString()
        {
            return c8db280583fd7d850a757dd1fd6227327.c228c8763204645ab222869cbc4cd9275(29378) + inPoint.Utils.FormatExtensions.FormatValue(SharedName) + c8db280583fd7d850a757dd1fd6227327.c228c8763204645ab222869cbc4cd9275(29391) + inPoint.Utils.FormatExtensions.FormatValue(SharedUntil);
        }
    }
}
namespace inPoint.Core.AdminAPI
{
    /// <summary>
    /// Wraps an ArgumentException that carries the parameter name and logs it under the general API
    /// exception event, with an empty third argument.
    /// </summary>
    public class AdminApiArgumentException : ApiException
    {
        public AdminApiArgumentException(string paramName, string message) : base(LoggingEvents.API_EXCEPTION, new ArgumentException(message, paramName), string.Empty)
        {
        }
    }
}
namespace inPoint.Core.AdminAPI.Users
{
    /// <summary>
    /// Admin group endpoints, versioned in the route and guarded by the admin authorization
    /// attribute.
    /// </summary>
    [Produces("application/json+hateoas", "application/json")]
    [Route("admin/v{version:apiVersion}/groups")]
    [ApiController]
    [AdminApiAuthorize]
    public class GroupsController : Controller
    {
        private readonly ILogger<UsersController> _logger;
        private readonly Manager _userModule;
        private readonly INorneniaWCF _norneniaWcf;
        private readonly IUnifyWcf _unifyWcf;

        public GroupsController(ILogger<UsersController> logger, Manager userModule, INorneniaWCF norneniaWcf, IUnifyWcf unifyWcf)
        {
            _logger = logger;
            _userModule = userModule;
            _norneniaWcf = norneniaWcf;
            _unifyWcf = unifyWcf;
        }

        /// <summary>
        /// The Id must be 0 because the store assigns it on insert. Any other value is rejected
        /// before anything is written.
        /// </summary>
        [HttpPost(Name = "AdminCreateGroup")]
        public ActionResult<GroupDetails> AdminCreateGroup(GroupDetails newGroup)
        {

            if (newGroup == null)
            {
                throw new ArgumentNullException(A.c8db280583fd7d850a757dd1fd6227327.c228c8763204645ab222869cbc4cd9275(29440));
            }

            if (newGroup.Id != 0)
            {
                throw new ArgumentException(string.Format(A.c8db280583fd7d850a757dd1fd6227327.c228c8763204645ab222869cbc4cd9275(29457), A.c8db280583fd7d850a757dd1fd6227327.c228c8763204645ab222869cbc4cd9275(29440), A.c8db280583fd7d850a757dd1fd6227327.c228c8763204645ab222869cbc4cd9275(3399), newGroup.Id), A.c8db280583fd7d850a757dd1fd6227327.c228c8763204645ab222869cbc4cd9275(29440));
            }

            NorneniaUser norneniaUser = Manager.GetNorneniaUser(A.c8db280583fd7d850a757dd1fd6227327.c228c8763204645ab222869cbc4cd9275(2809));
            // The group and its members are added as the user that Manager.GetNorneniaUser
            // returns, and the call returns the new id.
            int newId = UserModule.instance().manager().AddGroupWithMembers(norneniaUser, newGroup);
            // The created group is found by searching on name and tenant, then filtering by the
            // new id. SingleOrDefault returns null if no match is found and throws if more than
            // one result has that id.
            List<GroupDetails> groups = Manager.SearchGroupsDetails(newGroup.Name, true, newGroup.TenantId);
            GroupDetails createdGroup = groups.SingleOrDefault(group => group.Id == newId);
            return Ok(createdGroup);
        }

        [HttpPatch("{id}", Name = "AdminUpdateGroup")]
        public ActionResult<GroupDetails> AdminUpdateGroup([Required] int id, [FromBody][Required] JsonPatchDocument<GroupDetails> patch)
        {

            if (patch == null)
            {
                throw new ArgumentNullException(A.c8db280583fd7d850a757dd1fd6227327.c228c8763204645ab222869cbc4cd9275(29516));
            }

            // Rejects any operation whose path contains either of two protected fragments,
            // compared in lowercase, before the database is touched.
            if (patch.Operations.Any(operation => operation.path.ToLowerInvariant().Contains(A.c8db280583fd7d850a757dd1fd6227327.c228c8763204645ab222869cbc4cd9275(42295)) || operation.path.ToLowerInvariant().Contains(A.c8db280583fd7d850a757dd1fd6227327.c228c8763204645ab222869cbc4cd9275(42300))))
            {
                ModelState.AddModelError(A.c8db280583fd7d850a757dd1fd6227327.c228c8763204645ab222869cbc4cd9275(29527), A.c8db280583fd7d850a757dd1fd6227327.c228c8763204645ab222869cbc4cd9275(29564));
                return BadRequest(ModelState);
            }

            // The early BadRequest return and every exception leave the transaction uncommitted
            // when it is disposed. Only the path that reaches Commit stores the change.
            using (NorneniaDBConnection norneniaDbConnection = wpcommon.ConfigurationFileManager.NorneniaDbConnection)
            {
                using (IDbTransaction dbTransaction = norneniaDbConnection.BeginTransaction())
                {
                    // A missing group raises ApiException with the not-found logging event instead
                    // of returning a result.
                    GroupDetails groupDetails = Manager.GetGroupDetailsById(id, norneniaDbConnection, dbTransaction);
                    if (groupDetails == null)
                    {
                        throw new ApiException(string.Format(A.c8db280583fd7d850a757dd1fd6227327.c228c8763204645ab222869cbc4cd9275(29623), id), LoggingEvents.INFO_RESOURCE_TO_PATCH_NOT_FOUND);
                    }

                    // ApplyTo records patch errors, such as a bad path or a bad value, in
                    // ModelState instead of throwing, so validity is checked next.
                    patch.ApplyTo(groupDetails, ModelState);
                    if (!ModelState.IsValid)
                    {
                        return BadRequest(ModelState);
                    }

                    // A false result from the update is turned into an ApiException with the
                    // patch-error logging event, and nothing is committed.
                    bool flag = UserModule.instance().manager().UpdateGroup(groupDetails, norneniaDbConnection, dbTransaction);
                    if (!flag)
                    {
                        throw new ApiException(string.Format(A.c8db280583fd7d850a757dd1fd6227327.c228c8763204645ab222869cbc4cd9275(29662), id), LoggingEvents.ERROR_PATCHING_RESOURCE);
                    }

                    // The group is read back inside the same transaction before Commit, so the
                    // response shows the stored row rather than the patched object in memory.
                    GroupDetails groupDetailsById = Manager.GetGroupDetailsById(id, norneniaDbConnection, dbTransaction);
                    dbTransaction.Commit();
                    return Ok(groupDetailsById);
                }
            }
        }

        [HttpGet("{groupId}/members", Name = "GetGroupMembers")]
        public ActionResult<IEnumerable<UserInfo>> GetGroupMembers([FromRoute][Required] int groupId, [FromQuery] bool expandGroups = false)
        {

            if (expandGroups)
            {
                throw new NotImplementedException();
            }

            // Returns the UserMembers list held on the group that the WCF client fetched by id.
            GroupInfo groupInfo = _norneniaWcf.GroupGetById(groupId);
            GroupInfo groupInfo2 = groupInfo;
            List<UserInfo> userMembers = groupInfo2.UserMembers;
            return new ActionResult<IEnumerable<UserInfo>>(userMembers);
        }

        /// <summary>
        /// Both ids come from the route. The bool from the service is converted implicitly to
        /// ActionResult&lt;bool&gt;.
        /// </summary>
        [HttpGet("{groupId}/members/{userId}", Name = "IsUserMemberOfGroup")]
        public ActionResult<bool> IsUserMemberOfGroup([FromRoute][Required] int groupId, [FromRoute][Required] int userId)
        {
            // The group check runs through the Unify WCF service, not the Nornenia service that
            // GetGroupMembers uses.
            return _unifyWcf.UserGroup_IsUserInGroup(userId, groupId);
        }

    }
}
