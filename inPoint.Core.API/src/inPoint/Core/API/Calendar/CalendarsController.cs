/*
 * Issues signed calendar-feed tokens and later turns such a token back into a list of iCalendar
 * events. BuildToken checks who the caller may build a token for, packs the chosen sources
 * (reminders, a search form, a date range) into a pattern, and signs it with the configured
 * secret. GetCalendar, reachable without login, parses the token and builds a context. It then
 * adds reminder, shared and search-form events in that fixed order. Each event builder gets
 * GetItemAddress and GetPageAddress as callbacks, which share a base address looked up from the
 * registry once per controller instance.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;

using Ical.Net.CalendarComponents;
using Ical.Net.DataTypes;
using Ical.Net.Serialization;

using inPoint.Core.API;
using inPoint.Core.API.Shared;
using inPoint.Core.SDK.ApiErrors;
using inPoint.Core.SDK.Shared;
using inPoint.Registry;
using inPoint.Utils;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Primitives;

using Nornenia.API;
using Nornenia.DB; using static Nornenia.DB.DBAccess;
using Nornenia.Unify.Common;
using Nornenia.Unify.WCF;
using Nornenia.WCF;

using workplace.server.usermodule;

namespace inPoint.Core.API.Calendar
{
    /// <summary>
    /// Calendar API
    /// </summary>
    [ApiAuthorize]
    [Route("api/v{version:apiVersion}/cals")]
    [ApiController]
    public class CalendarsController : Controller
    {
        /// <summary>
        /// Cached result of the baseAddress property; it stays null until the first event needs a
        /// link.
        /// </summary>
        private readonly ILogger logger;
        private readonly CalendarConfig calendarConfig;
        private readonly IRegistryUtil registryUtil;
        private string privateBaseAddress;
        private const string SoftwareRegistryKey = "SOFTWARE\\ZenneBex";

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="registryUtil"></param>
        /// <param name="logger"></param>
        /// <param name="configuration"></param>
        public CalendarsController(IRegistryUtil registryUtil, ILogger<CalendarsController> logger, IConfiguration configuration)
        {
            this.logger = logger;
            // A missing "Calendar" section or a null configuration gives a default CalendarConfig
            // rather than a null reference.
            calendarConfig = configuration?.GetSection("Calendar").Get<CalendarConfig>() ?? new CalendarConfig();
            // A blank secret is replaced by the process-wide random fallback, so tokens can still
            // be signed and parsed.
            if(string.IsNullOrWhiteSpace(this.calendarConfig.TokenSecret))
                this.calendarConfig.TokenSecret = fallbackTokenSecret;
            this.registryUtil = registryUtil;
        }

        /// <summary>
        /// Created once when the type is initialised, so every controller instance in the process
        /// shares it, but its value differs between process runs.
        /// </summary>
        private static readonly string fallbackTokenSecret = CreateFallbackTokenSecret();

        private static string CreateFallbackTokenSecret()
        {
            // 32 random bytes give a 44-character Base64 string.
            byte[] bytes = new byte[32];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
                rng.GetBytes(bytes);
            return Convert.ToBase64String(bytes);
        }

        /// <summary>
        /// Two reminders count as equal when their ReminderID values match. Because nullable
        /// comparison treats two nulls as equal, all reminders without an ID collapse into the
        /// first one seen, and they hash to 0.
        /// </summary>
        private static readonly IEqualityComparer<Reminder> reminderComparote = new GenericEqualityComparer<Reminder>((c1, c2) => c1.ReminderID == c2.ReminderID, (c) => (c.ReminderID.HasValue ? c.ReminderID.Value.GetHashCode() : 0));

        /// <summary>
        /// Build Calendar token
        /// </summary>
        /// <param name="otherUserId"></param>
        /// <param name="includeReminders"></param>
        /// <param name="seachFormId"></param>
        /// <param name="searchCommonName"></param>
        /// <param name="searchLoadItems">if true all items will beluad to result set</param>
        /// <param name="from"></param>
        /// <param name="to"></param>
        /// <param name="norneniaWCF"></param>
        /// <param name="unifyWCF"></param>
        /// <returns>The BuildTokenResult</returns>
        [HttpPost("build", Name = "BuildToken")]
        [Produces("application/json")]
        public async Task<ActionResult<BuildTokenResult>> BuildToken([FromQuery] int otherUserId = 0, [FromQuery] bool includeReminders = false,
            [FromQuery] int seachFormId = 0, [FromQuery] string searchCommonName = null, [FromQuery] bool searchLoadItems = false,
            [FromQuery] DateTime? from = null, [FromQuery] DateTime? to = null,
            [FromServices] INorneniaWCF norneniaWCF = null,
            [FromServices] IUnifyWcf unifyWCF = null)
        {
            logger.LogInformation(LoggingEvents.ApiGeneralOperations, "Build with validation periodic Token for user {1} with reminders {2}, shares {3}, search form {4} (common name {5}, Load Items {6}) and with period {7}-{8}", otherUserId, includeReminders, false, seachFormId, searchCommonName, searchLoadItems, from, to);

            // The WCF client is injected from services, and every later step needs it to resolve
            // the caller.
            if (norneniaWCF == null) throw new ArgumentNullException(nameof(norneniaWCF));

            // Resolves the target user and enforces the permission rules before any token content
            // is built.
            otherUserId = BuildToken_Template(otherUserId, norneniaWCF);

            // A token must select at least reminders or a search form; shares are always off here,
            // so they cannot satisfy this check.
            if (!(includeReminders || false || seachFormId != 0))
                throw new ApiException(LoggingEvents.ApiInput, 500, "Input data canot be empty");

            NorneniaUser otherUser = Manager.GetNorneniaUser(null, otherUserId);

            // When no IUnifyWcf service is available, the settings stay null and the culture falls
            // back to "it-it".
            ClientSettings clientSettings = unifyWCF?.GetClientSettings(otherUser);

            CalendarTokenPatern patern = new CalendarTokenPatern
            {
                UserId = otherUserId,
                Culture = clientSettings?.Language ?? "it-it",
                RemindersInclude = includeReminders,
                SharesInclude = false,
                SearchFormId = seachFormId,
                SearchResultStartCommonName = searchCommonName,
                SearchLoadItems = searchLoadItems,
                FromDate = from,
                ToDate = to
            };

            // The signed string holds all the pattern fields, so the later GET request needs no
            // session or login.
            string token = patern.GenerateTokenString(calendarConfig.TokenSecret);

            // Produces an absolute URL to the anonymous GetCalendar action with the token as its
            // calToken query value.
            string calAddress = Url.Link("GetCalendar", new { calToken = token });

            // The work above is synchronous; the result is only wrapped to match the async
            // signature.
            return await Task.FromResult<ActionResult<BuildTokenResult>>(new BuildTokenResult
            {
                Token = token,
                GetCalendar = calAddress
            });
        }

        private static int BuildToken_Template(int otherUserId, INorneniaWCF norneniaWCF)
        {
            // Returns the caller's own id when otherUserId is 0. Root may target any user, and a
            // tenant admin may target only users of the same tenant. Anyone else gets an error
            // when asking for another user.
            UserInfo currentUser = norneniaWCF.WhoAmIEx();
            if (otherUserId == 0)
            {
                otherUserId = currentUser.Id;
            }
            else if (!norneniaWCF.IsRoot())
            {
                if (norneniaWCF.IsTenantAdmin())
                {
                    IPrincipalInfo otherUser = Manager.GetUserById(otherUserId, null, null);
                    // For example, a tenant admin of tenant 3 asking for a user of tenant 5 is
                    // rejected.
                    if (otherUser.TenantId != currentUser.TenantId)
                        throw new ApiException(LoggingEvents.ApiAuthorization, 500, "The user belongs to another tenant");
                }
                else
                {
                    throw new ApiException(LoggingEvents.ApiAuthorization, 500, "Not allowed to build a token for another user");
                }
            }
            return otherUserId;
        }

        /// <summary>
        /// Get calendar (ics)
        /// </summary>
        /// <param name="calToken"></param>
        /// <param name="cancellationToken"></param>
        /// <returns>The GetCalendar</returns>
        [AllowAnonymous]
        [Produces("text/calendar", "text/ical")]
        [HttpGet(Name = "GetCalendar")]
        public async Task<ActionResult<IEnumerable<CalendarEvent>>> GetCalendar([FromQuery] string calToken, CancellationToken cancellationToken = default)
        {
            // A non-empty token is masked as "***" so the signed token never reaches the log.
            logger.LogInformation(LoggingEvents.ApiGeneralOperations, "Get calendar {1}", string.IsNullOrEmpty(calToken) ? calToken : "***");

            // The token is the only credential for this anonymous endpoint; parsing it with the
            // same secret recovers the user and options chosen at build time.
            CalendarTokenPatern patern = CalendarTokenPatern.ParseTokenString(calToken, calendarConfig.TokenSecret);

            CalendarTokenContext context = CalendarTokenContext.Build(patern);

            List<CalendarEvent> result = new List<CalendarEvent>();

            // Results are concatenated without de-duplication across the three sources.
            if (patern.RemindersInclude)
            {
                result.AddRange(await GetReminderCalendarElements(context, cancellationToken));
            }

            if (patern.SharesInclude)
            {
                result.AddRange(await GetSharedCalendarElements(context, cancellationToken));
            }

            if (patern.SearchFormId != 0)
            {
                result.AddRange(await GetFormCalendarElements(context, cancellationToken));
            }

            return result;
        }

        private Task<List<CalendarEvent>> GetReminderCalendarElements(CalendarTokenContext context, CancellationToken cancellationToken)
        {
            // Starts with the token user's own reminders; the list is copied so group reminders
            // can be appended.
            List<Reminder> reminders = context.UnifyWcf.GetReminders(null, context.Token.UserId);

            List<Reminder> resultReminders = new List<Reminder>(reminders);

            NorneniaWCF norneniaWCF = context.NorneniaWcf;

            // A user without a tenant is looked up with tenant id 0.
            int tenantId = context.CurrentUser.TenantId.GetValueOrDefault();
            PrincipalSearchResult usersGropus = norneniaWCF.GetUsersGroups(tenantId, new PrincipalSearchOptions
            {
                IDs = new int[] { context.CurrentUser.Id },
                IncludeUsers = true,
                IncludeReferences = true

            });

            // Each group the current user references is queried only once, even if several
            // references point to it.
            IEnumerable<int> otherGroups = usersGropus.UserReferences.Select(u => u.ParentGroupId).Distinct();

            cancellationToken.ThrowIfCancellationRequested();

            foreach (int groupId in otherGroups)
            {
                UnifyWcf groupUnifyWCF = context.UnifyWcf;

                List<Reminder> reminders2 = groupUnifyWCF.GetReminders(null, null, groupId);
                foreach (Reminder reminder in reminders2)
                {
                    // Contains with the ID comparer is a linear scan, so a reminder shared by
                    // several groups is added only once.
                    if (!resultReminders.Contains(reminder, reminderComparote))
                        resultReminders.Add(reminder);
                }

                cancellationToken.ThrowIfCancellationRequested();

            }

            // Both bounds are inclusive and compare the normalised reminder date. A token with
            // only FromDate keeps everything from that date onward.
            if (context.Token.FromDate != null)
                resultReminders = resultReminders.Where(r => CalendarDateHelper.Normalize(r.ReminderDate) >= context.Token.FromDate.Value).ToList();

            if (context.Token.ToDate != null)
                resultReminders = resultReminders.Where(r => CalendarDateHelper.Normalize(r.ReminderDate) <= context.Token.ToDate.Value).ToList();

            List<CalendarEvent> result;
            // Event text is built under the token's culture, not the server's, so dates and labels
            // match the user's language.
            using (new CultureScope(context.Token.Culture, true))
            {
                result = resultReminders.Select((r) => 
                    new CalendarEventBuilder(calendarConfig, r, context, GetItemAddress, GetPageAddress, logger).Build(cancellationToken))
                    .Where(e => e != null)
                    .ToList();
            }

            return Task.FromResult(result);
        }

        private Task<List<CalendarEvent>> GetSharedCalendarElements(CalendarTokenContext context, CancellationToken cancellationToken)
        {
            logger.LogDebug("GetSharedDocuments");
            // Documents and elements are fetched separately, with a cancellation check after each
            // call.
            List<DocumentWithShareInfo> sharedDocuments = context.UnifyWcf.GetSharedDocuments();
            cancellationToken.ThrowIfCancellationRequested();
            logger.LogDebug("GetSharedElements");
            List<ElementWithShareInfo> sharedElements = context.UnifyWcf.GetSharedElements();
            cancellationToken.ThrowIfCancellationRequested();

            List<CalendarEvent> result;
            using (new CultureScope(context.Token.Culture, true))
            {
                CalendarEventSharedBuilder[] documentBuilders = sharedDocuments.Select((document) => new CalendarEventSharedBuilder(document, true, calendarConfig, context, GetItemAddress, GetPageAddress, logger)).ToArray();
                CalendarEventSharedBuilder[] elementBuilders = sharedElements.Select((element) => new CalendarEventSharedBuilder(element, true, calendarConfig, context, GetItemAddress, GetPageAddress, logger)).ToArray();

                // Builders without a ShowDate are removed first, which is what makes
                // ShowDate.Value safe in the date filters below.
                List<CalendarEventSharedBuilder> builders = documentBuilders
                    .Union(elementBuilders)
                    .Where(b => b.ShowDate != null)
                    .ToList();

                if (context.Token.FromDate != null)
                    builders = builders.Where(r => CalendarDateHelper.Normalize(r.ShowDate.Value) >= context.Token.FromDate.Value).ToList();

                if (context.Token.ToDate != null)
                    builders = builders.Where(r => CalendarDateHelper.Normalize(r.ShowDate.Value) <= context.Token.ToDate.Value).ToList();

                // Only builders that survive the date filters are built, so no work is spent on
                // events outside the range.
                result = builders.Select((builder) => builder.Build(cancellationToken))
                    .Where(e => e != null)
                    .ToList();
            }

            return Task.FromResult(result);
        }

        private Task<List<CalendarEvent>> GetFormCalendarElements(CalendarTokenContext context, CancellationToken cancellationToken)
        {
            // Results are fetched in pages of 1000. For example, 2,500 hits are read as pages 0, 1
            // and 2 with 1000, 1000 and 500 items, and the loop continues until a page ends it.
            const int PageSize = 1000;

            List<CalendarEvent> resultElements = new List<CalendarEvent>();

            int pageIndex = 0;
            // The loop ends only through one of the breaks below or an exception, so each exit
            // condition matters.
            while (true)
            {
                cancellationToken.ThrowIfCancellationRequested();
                SearchResult result;
                try
                {
                    logger.LogInformation("Start query {0} page {1} pagesize {2}", context.Token.SearchFormId, pageIndex, PageSize);
                    result = context.UnifyWcf.SearchFreeTextForm(context.Token.SearchFormId, null, pageIndex, PageSize);
                    logger.LogDebug("End query {0} page {1} pagesize {2} items {3} all {4} time {5}", context.Token.SearchFormId, pageIndex, PageSize, result?.Items?.Count, result?.TotalCount, result?.TotalTime);
                }
                catch (FaultException<inPointFault> e)
                {
                    // Fault code 601 from the search service ends paging quietly and keeps the
                    // events already collected. Any other fault is logged and rethrown.
                    if ((int)e.Detail.ErrorCode == 601)
                    {
                        break;
                    }

                    logger.LogDebug(e, "GetFormDataFreeText | - formId {0} page {1} pagesize {2} exception", context.Token.SearchFormId, pageIndex, PageSize);
                    throw;
                }

                // A null result or a zero total means the form found nothing at all.
                if (result == null || result.TotalCount == 0) // No results
                    break;

                // An empty page after earlier pages means paging has run past the last item.
                if (result.Items?.Any() != true) //No more results 
                    break;


                // These counters only feed the debug log below.
                int items = 0;
                int CalendarEvents = 0;
                using (new CultureScope(context.Token.Culture, true))
                {
                    foreach (SearchResultItem item in result.Items)
                    {

                        items++;
                        cancellationToken.ThrowIfCancellationRequested();
                        // Each search hit is turned into at most one event; hits the builder
                        // rejects return null and are skipped.
                        CalendarEvent CalendarEvent = new CalendarEventFormBuilder(calendarConfig, item, context, GetItemAddress, GetPageAddress, logger).Build(cancellationToken);
                        if (CalendarEvent != null)
                        {
                            resultElements.Add(CalendarEvent);
                            CalendarEvents++;
                        }
                    }
                }

                logger.LogDebug("End query {0} page {1} pagesize {2} Events {3}", context.Token.SearchFormId, pageIndex, PageSize, CalendarEvents);

                pageIndex += 1;
            }

            return Task.FromResult(resultElements);
        }

        private Uri GetItemAddress(string reminderCommonName)
        {
            // Items and pages resolve to the same URL form.
            return GetPageAddress(reminderCommonName);
        }

        private Uri GetPageAddress(string reminderCommonName)
        {
            return new Uri($"{baseAddress}/?page={reminderCommonName}");
        }

        private string baseAddress
        {
            get
            {
                // After the first lookup, the cached value is reused for every later event on this
                // controller instance.
                if (!string.IsNullOrEmpty(privateBaseAddress))
                    return privateBaseAddress;

                string shareAddress = GetShareaddress();
                if (!string.IsNullOrEmpty(shareAddress))
                {
                    privateBaseAddress = shareAddress;
                    logger.LogInformation("Get share address {shareAddress}", privateBaseAddress);
                }
                else
                {
                    UriBuilder builder = new UriBuilder(bAddress);
                    builder.Port = 3000;
                    builder.Path = "";
                    privateBaseAddress = builder.ToString();
                    logger.LogWarning("Can't find share address. Use simulated {privateBaseAddress}", privateBaseAddress);
                }

                return privateBaseAddress;
            }
        }

        internal string GetShareaddress()
        {
            // Both values are read from the 64-bit view of the local machine hive, with an empty
            // string as the default when a value is missing.
            string alias = registryUtil.GetStringValue(logger, ShareAliasRegistryKey, "", RegistryHive.LocalMachine, RegistryView.Registry64);
            string domain = registryUtil.GetStringValue(logger, ShareDomainRegistryKey, "", RegistryHive.LocalMachine, RegistryView.Registry64);

            // An address is returned only when both alias and domain are non-empty; they are
            // joined directly, with no separator between them.
            if (!string.IsNullOrEmpty(alias))
            {
                if (!string.IsNullOrEmpty(domain))
                    return "http://" + alias + domain + "/";
            }
            return null;
        }

        internal static string ShareAliasRegistryKey => ServerConfiguratorRegistryKey("ShareAlias");
        internal static string ShareDomainRegistryKey => ServerConfiguratorRegistryKey("ShareDomain");
        /// <summary>
        /// Builds the path HKEY_LOCAL_MACHINE\ + SoftwareRegistryKey + "SharePack" + \ + value
        /// name. No separator is added between the constant and "SharePack".
        /// </summary>
        internal static string ServerConfiguratorRegistryKey(string valueName) => CompanyRegistryKey("SharePack") + @"\" + valueName;
        internal static string CompanyRegistryKey(string pack) => @"HKEY_LOCAL_MACHINE\" + SoftwareRegistryKey + pack;

        private string bAddress
        {
            get
            {
                // Uses the GetCalendar route only to get this request's scheme, host and port; the
                // path is then cleared.
                UriBuilder builder = new UriBuilder(Url.Link("GetCalendar", null));
                builder.Path = "";
                return builder.ToString();
            }
        }
    }
}
