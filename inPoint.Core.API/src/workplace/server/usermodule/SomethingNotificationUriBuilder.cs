/*
 * Builds calendar events for notifications, with helpers that load the data those events draw on.
 * The constructor takes an Env, two functions that turn an item URI string into a Uri, and a
 * logger, and rejects a null for any of the first three. Subclasses implement Create, and they
 * fetch hierarchy items, element formats, localized template texts, user details and breadcrumbs
 * through the protected helpers. Most helpers go through CacheValue, which looks in a dictionary
 * held on Env, loads on a miss, logs any failure as a warning and stores the result. Reminder
 * priorities are mapped to iCalendar priority numbers.
 */
using Ical.Net.CalendarComponents;
using inPoint.Utils.Extensions;
using Microsoft.Extensions.Logging;
using Nornenia.API;
using Nornenia.DB; using static Nornenia.DB.DBAccess;
using Nornenia.Unify.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using inPoint.Utils;
using wpcommon;

// Add more usings above!

namespace workplace.server.usermodule
{
    internal abstract partial class SomethingNotificationUriBuilder
    {
        #region ========================================== General =========================================
        #region public fields ---------------------------------------------------------------------------
        public Env Env
        {
            get { return _env; }
        }

        public Func<string, Uri> _getUriFromItemUri
        {
            get { return _gethUriFromItemUri; }
        }

        public Func<string, Uri> _getWebUriFromItemUri
        {
            get { return _getWebUriFromItemUriFunc; }
        }

        public ILogger Logger { get { return _logger; } }
        #region private fields --------------------------------------------------------------------------
        private readonly Env _env;
        private readonly Func<string, Uri> _gethUriFromItemUri;
        private readonly Func<string, Uri> _getWebUriFromItemUriFunc;
        private readonly ILogger _logger;
        #region consturctor -----------------------------------------------------------------------------
        /// <summary>
        /// Unlike the other three arguments, logger is accepted without a null check.
        /// </summary>
        protected SomethingNotificationUriBuilder(Env env, Func<string, Uri> getUriFromItemUri, Func<string, Uri> getWebUriFromItemUri, ILogger logger)
        {
            _env = env ?? throw new ArgumentNullException(nameof(env));
            _gethUriFromItemUri = getUriFromItemUri ?? throw new ArgumentNullException(nameof(getUriFromItemUri));
            _getWebUriFromItemUriFunc = getWebUriFromItemUri ?? throw new ArgumentNullException(nameof(getWebUriFromItemUri));
            _logger = logger;
        }

        /// <summary>
        /// Each subclass builds the event here; the token is passed so a subclass can stop work
        /// once the client has aborted.
        /// </summary>
        public abstract CalendarEvent Create(System.Threading.CancellationToken clientAbortedToken);
        #region utils -----------------------------------------------------------------------------------

        /// <summary>
        /// Treats the value as local time and converts it through the ToUTC extension with
        /// DateTimeKind.Local.
        /// </summary>
        public static DateTime? ToUTC(DateTime? dateTimeLocal)
        {
            return dateTimeLocal.ToUTC(DateTimeKind.Local);
        }

        public static DateTime ToUTC(DateTime dateTimeLocal)
        {
            return dateTimeLocal.ToUTC(DateTimeKind.Local);
        }

        /// <summary>
        /// Calls the SetDateTimeKind extension, which works on the nullable value.
        /// </summary>
        public static DateTime? SetDateTimeKind(DateTime? dateTime, DateTimeKind dateTimeKindForSet)
        {
            return dateTime.SetDateTimeKind(dateTimeKindForSet);
        }

        public static DateTime SetDateTimeKind(DateTime dateTime, DateTimeKind dateTimeKindForSet)
        {
            return dateTime.SetDateTimeKind(dateTimeKindForSet);
        }

        /// <summary>
        /// Never throws: any failure, including a malformed URI in the ItemURI constructor, is
        /// logged as a warning and gives null, so callers must handle a missing item.
        /// </summary>
        protected HierarchyItem UnifyGetHierarchyItemByItemUri(string userItemUri)
        {
            try
            {
                var itemUri = new ItemURI(userItemUri);
                // A URI with an Eid is loaded as a document with rewind set; any other URI is
                // loaded as a hierarchy element.
                if (itemUri.HasEid)
                {
                    return Env.UnifyWcf.GetDocument(userItemUri, rewind: true);
                }
                else
                {
                    return Env.UnifyWcf.GetHierarchyElement(userItemUri);
                }
            }
            catch (Exception ex)
            {
                Logger
                    .WithWarning("HierarchyItem could not be loaded\n" + nameof(HierarchyItem) + " is important for Breadcrumb etc, but may not be mandatory in all cases.")
                    .Args(userItemUri).Exception(ex).Log();

                return null;
            }
        }

        protected ElementFormat GetUnifyElementFormat(int elementFormatId)
        {
            // Results are cached per format id in Env.FormatCache, so each id is fetched at most
            // once for that cache, even when the fetch fails.
            return CacheValue(elementFormatId, e => Env.UnifyWcf.GetElementFormat(e), Env.FormatCache,
                onError: e => Logger
                .WithWarning("ElementFormat could not be loaded")
                .Args(elementFormatId).Exception(e).Log()
                );
        }

        protected ElementFormat GetUnifyElementFormat(string userItemUri)
        {
            // No cache dictionary is passed, so every call goes to the service again.
            return CacheValue(userItemUri, e => Env.UnifyWcf.GetElementFormatByItemUri(e), null,
                onError: e => Logger.WithWarning("ElementFormat could not be loaded")
                                    .Args(userItemUri).Exception(e).Log()
                );
        }

        /// <summary>
        /// Returns null when the language has no matching entry or the entry's value is null; a
        /// warning is logged in that case.
        /// </summary>
        protected string GetDefaultTemplateLoc(SystemLocalization.DefaultCalendarTemplates localization)
        {
            var langTag = Env.Token.UsedLangTag;
            var localizations = GetLocalizationValues(langTag);
            // Entries are matched on the integer value of the enum member.
            var localizationValue = localizations?.FirstOrDefault(e => e.Id == (int)localization);
            if (localizationValue == null || localizationValue.Value == null)
            {
                Logger.WithWarning("localization could not be loaded\nbuild-in will be used.")
                                    .Args(localization, langTag, (int)localization).Log();
            }
            return localizationValue?.Value;
        }


        private List<LocalizationValue> GetLocalizationValues(string langTag)
        {
            // Cached per language tag in Env.LocalizationsCache, so a failed load is stored as
            // null and not retried for that tag.
            return CacheValue(langTag, e => Env.NorneniaWcf.LocalizationGetAll("WPUnify", e, true), Env.LocalizationsCache,
                onError: e => Logger
                    .WithWarning("localizations could not be loaded")
                    .Args(langTag).Exception(e).Log()
                );
        }

        protected Uri GetUserEmailAsUri(int userId)
        {
            var userEmail = GetUserEmail(userId);

            // A user with no usable email gives null rather than a mailto Uri.
            return userEmail == null ? null : new Uri("mailto:" + userEmail);
        }
        protected string GetUserEmail(int userId)
        {
            var user = GetUserDetails(userId);
            // A missing user, or an email that is empty or only whitespace, is normalized to null.
            return string.IsNullOrWhiteSpace(user?.Email) ? null : user.Email;
        }

        protected UserDetails GetUserDetails(int userId)
        {
            // User details are cached by user id in Env.UserCache.
            return CacheValue(userId, e => Manager.FindUserDetailsById(e), Env.UserCache,
                onError: e => Logger
                    .WithWarning("user details could not be loaded")
                    .Args(userId).Exception(e).Log()
                );
        }

        protected string GetUnifyBreadcrumb(string userItemUri)
        {
            // Breadcrumbs are cached per item URI in Env.BreadcrumbCache.
            return CacheValue(userItemUri, e => Env.UnifyWcf.GetBreadcrumb(e), Env.BreadcrumbCache,
                onError: e => Logger
                    .WithWarning("Breadcrumb could not be loaded")
                    .Args(userItemUri).Exception(e).Log()
                );
        }

        /// <summary>
        /// With a null dictionary this is a plain guarded call: the generator runs every time and
        /// nothing is stored.
        /// </summary>
        protected static TValue CacheValue<TKey, TValue>(TKey key, Func<TKey, TValue> cacheGenerator
            , Dictionary<TKey, TValue> cacheV, Action<Exception> onError)
        {
            if (cacheV != null && cacheV.TryGetValue(key, out var result))
                return result;
            result = default;
            try
            {
                // An exception is swallowed after onError runs, so the caller receives
                // default(TValue), which is null for reference types.
                result = cacheGenerator(key);
            }
            catch (Exception ex)
            {
                onError?.Invoke(ex);
            }
            // The result is stored even after a failure, so later lookups of that key return the
            // cached default without calling the generator.
            if (cacheV != null) cacheV[key] = result;
            return result;
        }
        #endregion
        #endregion
        #endregion
        #endregion
        /// <summary>
        /// Maps reminder priorities onto the iCalendar scale, where 1 is highest, 5 normal, 9
        /// lowest and 0 undefined; any value not listed falls back to 5.
        /// </summary>
        protected static int GetICalendarPriority(ReminderPriority priority)
        {
            switch (priority)
            {
                case ReminderPriority.NONE: // "The event has no priority; 5 is a normal priority, 1-4 higher priority than normal, and 6-9 lower priority than normal."
                    return 0;
                case ReminderPriority.LOW: // "The event has a priority of 9, the lowest priority; 0 is an undefined priority."
					return 9;
                case ReminderPriority.NORMAL: // "The event has a priority of 5, a normal priority; 0 is an undefined priority."
					return 5;
                case ReminderPriority.HIGH: // "The event has a priority of 1, the highest priority, near-term priorities (1) being more important than far-term priorities (9)."
					return 1;
                default:
                    return 5;
            }
        }
        #endregion
    }
}
