/*
 * Turns one reminder into an iCalendar event for an export query, or drops it when its date falls
 * outside the query's window. The constructor captures the config and the reminder, and reads the
 * start and finish bounds from the query token. GetEvent may load the reminder's hierarchy item to
 * choose an element format. It then builds the summary, location and description from configured
 * templates, falling back to built-in defaults, and expands them with tokens CalendarHelper
 * derives from the reminder, its web URL and its creator.
 */
using Ical.Net;
using Ical.Net.CalendarComponents;
using Ical.Net.DataTypes;
using inPoint.Common;
using inPoint.Core.API.Calendar;
using Microsoft.Extensions.Logging;
using Nornenia.Unify.Common;
using System;
using System.Threading;

namespace cyroRel.Core.API.Calendar.Rawcache
{
    internal class CalendarReminder : HierarchiedCalendarData
    {
        #region Constants

        /// <summary>
        /// Default summary template, and also the placeholder that ReplaceReferenceVariables swaps
        /// for the reminder's reason.
        /// </summary>
        private const string _sReason = "{Reason}";
        /// <summary>
        /// Default description: a "Reminder" line, the reason, a blank line, then the breadcrumb,
        /// separated by CRLF.
        /// </summary>
        private const string _sDescDefaultTemplate = "Reminder\r\n{Reason}\r\n\r\n{BreadCrumb}";
        /// <summary>
        /// Default location template, and the placeholder that is replaced with the breadcrumb.
        /// </summary>
        private const string _sBreadcrumbKey = "{BreadCrumb}";

        #endregion

        #region Fields

        private readonly CalendarConfig _config;
        private readonly Reminder _reminder;
        /// <summary>
        /// Window bounds taken once from the query token; a null bound leaves that side of the
        /// window open.
        /// </summary>
        private readonly DateTime? _startDate;
        private readonly DateTime? _finishDate;

        #endregion

        #region Properties

        public CalendarConfig Config
        {
            get
            {
                return _config;
            }
        }

        public Reminder Reminder
        {
            get
            {
                return _reminder;
            }
        }

        #endregion

        #region Constructor

        internal CalendarReminder(CalendarConfig config, Reminder reminder, Unify.ExportQuery query, Func<string, Uri> getWebUriFromItemUri, Func<string, Uri> getUriFromItemUri, ILogger logger) : base(query, getWebUriFromItemUri, getUriFromItemUri, logger)
        {
            _config = config;
            _reminder = reminder;
            _startDate = query.Token.StartDate;
            _finishDate = query.Token.FinishDate;
        }

        #endregion

        #region EventGet

        public override CalendarEvent GetEvent(CancellationToken ct)
        {
            ct.ThrowIfCancellationRequested();
            var url = _getWebUriFromItemUri(Reminder.ItemUri);

            // The item is loaded only when the environment token requests it; otherwise item stays
            // null and so does format.
            var item = Env.Token.SearchLoadItems 
                ? _getHierarchyItem(Reminder.ItemUri) 
                : null;

            ElementFormat format = null;
            // An element's format is looked up by its FormatId, while a document's is looked up by
            // the reminder's item URI; any other item leaves format null.
            if (item is HierarchyElement element)
                format = _getFormatFromFormatId(element.FormatId);
            else if (item is HierarchyDocument)
                format = _getFormatFromFormatId(Reminder.ItemUri);

            // The comparisons are strict, so a date equal to a bound is kept; a date one second
            // before the start returns null.
            var date = ToUtc(Reminder.ReminderDate);
            if (_startDate.HasValue)
            {
                if (date < _startDate.Value)
                    return null;
            }
            if (_finishDate.HasValue)
            {
                if (date > _finishDate.Value)
                    return null;
            }

            // A configured template takes precedence, and a null result falls back to the
            // constant.
            var sSummaryTemplate = GetTemplate(SystemLocalization.DefaultCalendarTemplates.ReminderSummary) ?? _sReason;
            var sDescritionTemplate = GetTemplate(SystemLocalization.DefaultCalendarTemplates.ReminderDescription) ?? _sDescDefaultTemplate;
            var sLocationTemplate = GetTemplate(SystemLocalization.DefaultCalendarTemplates.ReminderLocation) ?? _sBreadcrumbKey;

            var tokens = CalendarHelper.ReminderTokens(Reminder, url.ToString(), _getUser(Reminder.CreatorID));
            // The event lasts one hour from the reminder time and is marked transparent so it does
            // not count as busy time. The organizer name falls back to the base user's full name
            // when the display name is empty.
            var output = new CalendarEvent
            {
                Uid = "reminder" + Reminder.ItemUri,
                Url = _getUriFromItemUri(Reminder.ItemURI),
                Organizer = new Organizer
                {
                    CommonName = string.IsNullOrEmpty(Reminder.CreatorUserDisplayName) ? _getBaseUser(Reminder.CreatorID).FullName : Reminder.CreatorUserDisplayName,
                    Value = _generateUserUri(Reminder.CreatorID)
                },
                Priority = ConvertPriority(Reminder.Priority),
                DtStamp = new CalDateTime(date),
                Start = new CalDateTime(date),
                End = new CalDateTime(date.AddHours(1)),
                Transparency = "TRANSPARENT",
                Summary = CalendarHelper.FormatTemplate(sSummaryTemplate, tokens, format, item),
                Location = CalendarHelper.FormatTemplate(sLocationTemplate, tokens, format, item),
                Description = CalendarHelper.FormatTemplate(sDescritionTemplate, tokens, format, item),
            };

            return output;
        }

        #endregion

        #region Utils

        /// <summary>
        /// The breadcrumb is computed through the base class only when it is null or empty, then
        /// stored on the reminder so later calls reuse it.
        /// </summary>
        private String BreadCrumb(Reminder reminder)
        {
            if (String.IsNullOrEmpty(reminder.Breadcrumb))
            {
                reminder.Breadcrumb = base.BreadCrumb(reminder.ItemUri);
            }
            return reminder.Breadcrumb;
        }

        /// <summary>
        /// A null input returns null; otherwise both the reason and breadcrumb placeholders are
        /// replaced.
        /// </summary>
        private string ReplaceReferenceVariables(string input)
        {
            string output = input;
            output = output?.Replace(_sReason, Reminder.Reason);
            output = output?.Replace(_sBreadcrumbKey, BreadCrumb(Reminder));
            return output;
        }

        #endregion
    }
}
