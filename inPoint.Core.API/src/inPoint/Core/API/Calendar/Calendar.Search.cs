/*
 * Turns one search result into an iCalendar event, or returns null when no date can be found or
 * the date falls outside the requested window. TryCreateEvent takes the date from the field
 * matching the configured start common name (GetDate), else from a creation-date extra field,
 * passes it through Normalize and checks it against the window before any item is loaded. Only
 * when SearchLoadItems is set does it load the item to get the creator's name and email and to
 * resolve the format the templates use. The URL, author, reason and extra fields become tokens
 * that fill the summary, location and description templates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CsvHelper;
using Ical.Net.CalendarComponents;
using Ical.Net.DataTypes;
using inPoint.Common;
using inPoint.Utils;
using Microsoft.Extensions.Logging;
using Nornenia.Unify.Common;

namespace inPoint.Core.API.Calendar
{
    /// <summary>
    /// Holds one search result and the time window read from parameters.Token at construction; each
    /// TryCreateEvent call builds a new event from that state.
    /// </summary>
    internal class Calendar_Search : CalendarSearchBase
    {
        /// <summary>
        /// Fallback templates, used when GetTemplateValue returns null for the matching configured
        /// template.
        /// </summary>
        private const string ReasonToken = "{Reason}";
        /// <summary>
        /// Default description: the reason, a blank line, the breadcrumb, the type, another blank
        /// line and the field list, separated by CRLF line breaks.
        /// </summary>
        private const string DescriptionToken = "{Reason}\r\n\r\n{BreadCrumb}\r\nType: {Type}\r\n\r\n{Fields}";
        private const string LocationToken = "{BreadCrumb}";

        private readonly CalendarConfig _calendarConfig;
        private readonly SearchResultItem _searchResultItem;

        /// <summary>
        /// A null bound leaves that side of the window open.
        /// </summary>
        private readonly DateTime? _appointmentStartTime;
        private readonly DateTime? _appointmentEndTime;

        internal Calendar_Search(CalendarConfig calendarConfig, SearchResultItem searchResultItem, CalendarSearchCondition parameters, Func<string, Uri> getWebUriFromItemUri, Func<string, Uri> getUriFromItemUri, ILogger logger) : base(parameters, getWebUriFromItemUri, getUriFromItemUri, logger)
        {
            _calendarConfig = calendarConfig;
            // Rejecting a null search result here lets TryCreateEvent and GetDate dereference it
            // without checks; calendarConfig is not checked.
            _searchResultItem = searchResultItem ?? throw new ArgumentNullException("SearchResultItem");
            _appointmentStartTime = parameters.Token.StartTime;
            _appointmentEndTime = parameters.Token.EndTime;
        }

        public CalendarConfig Config => _calendarConfig;

        public SearchResultItem SearchResultItem => _searchResultItem;

        public override CalendarEvent TryCreateEvent(CancellationToken cancellation)
        {
            // Start time for the trace timings; it is reset after each logged phase so each
            // message reports only that phase.
            DateTime analyserDurationBegin = DateTime.Now;
            cancellation.ThrowIfCancellationRequested();

            DateTime? date = null;
            // GetDate is only tried when a start common name is configured; otherwise the
            // creation-date fallback below decides.
            if (!string.IsNullOrEmpty(Env.Token.SearchResultStartCommonName))
                date = GetDate();

            if (!date.HasValue)
            {
                // Fallback uses the first extra field holding an element or document record
                // creation date or a mail creation date, and casts its value to DateTime.
                SearchResultItemExtraField extraField = _searchResultItem.ExtraFields.FirstOrDefault(f => f.ElementField == ElementField.DisRecord_DisRecordCreationDate || f.DocumentField == DocumentField.DisRecord_DisRecordCreationDate || f.MailField == MailField.Mail_MailCreationDate);
                if (extraField != null)
                    date = (DateTime)extraField.Value;
            }

            // An item with no usable date cannot be placed in the calendar, so it is skipped
            // instead of raising an error.
            if (!date.HasValue)
                return null;

            date = Normalize(date);

            // To avoid calculating dates for kinks, check timelimits before LoadItems.
            if (_appointmentStartTime.HasValue && date.Value < _appointmentStartTime.Value)
            {
                return null;
            }
            if (_appointmentEndTime.HasValue && date.Value > _appointmentEndTime.Value)
            {
                return null;
            }

            string reason;
            // Precedence is element, then document, then mail: a result with both document and
            // mail fields gets "Document"; with no typed extra field the reason is null.
            if (_searchResultItem.ExtraFields.Any(f => f.ElementField.HasValue))
                reason = "Element";
            else if (_searchResultItem.ExtraFields.Any(f => f.DocumentField.HasValue))
                reason = "Document";
            else if (_searchResultItem.ExtraFields.Any(f => f.MailField.HasValue))
                reason = "Mail";
            else
                reason = null;

            // The web URL feeds the tokens, while the event's Url property uses the other
            // resolver.
            Uri url = _getWebUriFromItemUri(_searchResultItem.ItemUri);
            HierarchyItem hierarchyItem = null;

            string author = _searchResultItem.Author;
            string email = null;

            if (Env.Token.SearchLoadItems)
            {
                // If LoadItem returns null, author stays the search result's Author, email stays
                // null and no format is resolved.
                hierarchyItem = LoadItem(_searchResultItem.ItemUri);

                if (hierarchyItem != null)
                {
                    TimeSpan spent = DateTime.Now - analyserDurationBegin;
                    Logger.WithTrace("Search result item loaded in {Spent}").Args(new object[] { spent }).Log();
                    analyserDurationBegin = DateTime.Now;

                    author = GetUserByLogin(hierarchyItem.CreatorId).FullName;
                    email = GetUserByLogin(hierarchyItem.CreatorId).Email;

                    spent = DateTime.Now - analyserDurationBegin;
                    Logger.WithTrace("Appointment initialized in {Spent}").Args(new object[] { spent }).Log();
                    analyserDurationBegin = DateTime.Now;
                }
            }

            // The templates get a format only together with a loaded item; otherwise both are
            // passed as null.
            ElementFormat format = hierarchyItem == null ? null : GetFormatById(_searchResultItem.FormatId);

            // Keys are "Field." plus the enum name, e.g. a document field Title becomes
            // "Field.Title". Union drops entries whose name and value are both equal, but two
            // entries sharing a name with different values make ToDictionary throw
            // ArgumentException.
            Dictionary<string, string> extraInfo = _searchResultItem.ExtraFields.Where(f => f.ElementField.HasValue).Select(f => new { Name = $"{f.ElementField}", Value = f.Format.FormattedValue(f.Value) }).Union(
                                                   _searchResultItem.ExtraFields.Where(f => f.DocumentField.HasValue).Select(f => new { Name = $"{f.DocumentField}", Value = f.Format.FormattedValue(f.Value) })).Union(
                                                   _searchResultItem.ExtraFields.Where(f => f.MailField.HasValue).Select(f => new { Name = $"{f.MailField}", Value = f.Format.FormattedValue(f.Value) }))
                                                   .ToDictionary(pair => "Field." + pair.Name, pair => pair.Value);

            // Each template falls back to its constant, so the summary defaults to just the
            // reason.
            string calendarEventTemplate = GetTemplateValue(SystemLocalization.DefaultCalendarTemplates.CalendarEvent) ?? ReasonToken;
            string calendarLocationTemplate = GetTemplateValue(SystemLocalization.DefaultCalendarTemplates.CalendarLocation) ?? LocationToken;
            string calendarDescriptionTemplate = GetTemplateValue(SystemLocalization.DefaultCalendarTemplates.CalendarDescription) ?? DescriptionToken;

            (string, string)[] tokens = CalendarHelper.SearchFromTokens(_searchResultItem, url.ToString(), author, email, date.Value, reason, extraInfo);
            // The Uid is the item URI prefixed with "uid:". The event lasts one hour (a 09:00 date
            // ends at 10:00) and is TRANSPARENT, so in iCalendar terms it does not block free/busy
            // time. The organizer is omitted when the author is empty, and its mailto address is
            // omitted when there is no email.
            CalendarEvent ev = new CalendarEvent()
            {
                Uid = "uid:" + _searchResultItem.ItemUri,
                Url = _getUriFromItemUri(_searchResultItem.ItemUri),
                Organizer = string.IsNullOrEmpty(author) ? null : new Organizer
                {
                    CommonName = author,
                    Value = string.IsNullOrEmpty(email) ? null : new Uri("mailto:" + email)
                },

                DtStamp = new CalDateTime(date.Value),

                Start = new CalDateTime(date.Value),
                End = new CalDateTime(date.Value.AddHours(1)),
                Transparency = "TRANSPARENT",

                Summary = CalendarHelper.FormatTemplate(calendarEventTemplate, tokens, format, hierarchyItem, '{', '}'),
                Location = CalendarHelper.FormatTemplate(calendarLocationTemplate, tokens, format, hierarchyItem, '{', '}'),
                Description = CalendarHelper.FormatTemplate(calendarDescriptionTemplate, tokens, format, hierarchyItem, '{', '}')
            };

            return ev;
        }

        /// <summary>
        /// Tries element fields, then document fields, then mail fields. The first kind whose view
        /// settings have an entry with the configured common name (ignoring case) and a date format
        /// decides the result: the matching extra field's value, or null if that field is absent or
        /// not a DateTime. A kind without such a setting falls through to the next.
        /// </summary>
        private DateTime? GetDate()
        {
            string commonName = Env.Token.SearchResultStartCommonName;
            int formatId = _searchResultItem.FormatId;

            // Check date in ElementField
            if (_searchResultItem.ExtraFields.Any(i => i.ElementField.HasValue))
            {
                // Element and document settings come from the result's format, while mail settings
                // come from the service call below.
                ElementFieldViewSettings elementFieldViewSettings = GetFormatById(formatId).ElementFieldViewSettings.FirstOrDefault(fvs => string.Equals(fvs.CommonName, commonName, StringComparison.OrdinalIgnoreCase));

                if (elementFieldViewSettings != null && (elementFieldViewSettings.Format == CustomFormats.DateWithTime || elementFieldViewSettings.Format == CustomFormats.OnlyDate))
                {
                    SearchResultItemExtraField extraField = _searchResultItem.ExtraFields.FirstOrDefault(i => i.ElementField == elementFieldViewSettings.Field);
                    return extraField?.Value as DateTime?;
                }
            }

            // Check date in DocumentField
            if (_searchResultItem.ExtraFields.Any(i => i.DocumentField.HasValue))
            {
                DocumentFieldViewSettings documentFieldViewSettings = GetFormatById(formatId).DocumentFieldViewSettings.FirstOrDefault(fvs => string.Equals(fvs.CommonName, commonName, StringComparison.OrdinalIgnoreCase));

                if (documentFieldViewSettings != null && (documentFieldViewSettings.Format == CustomFormats.DateWithTime || documentFieldViewSettings.Format == CustomFormats.OnlyDate))
                {
                    SearchResultItemExtraField extraField = _searchResultItem.ExtraFields.FirstOrDefault(i => i.DocumentField == documentFieldViewSettings.Field);
                    return extraField?.Value as DateTime?;
                }
            }

            // Check date in MailField
            if (_searchResultItem.ExtraFields.Any(i => i.MailField.HasValue))
            {
                List<MailFieldViewSettings> customMailFieldViewSettings = Env.UnifyWcf.GetMailFieldViewSettings();
                MailFieldViewSettings mailFieldViewSettings = customMailFieldViewSettings.FirstOrDefault(fvs => string.Equals(fvs.CommonName, commonName, StringComparison.OrdinalIgnoreCase));

                if (mailFieldViewSettings != null && (mailFieldViewSettings.Format == CustomFormats.DateWithTime || mailFieldViewSettings.Format == CustomFormats.OnlyDate))
                {
                    SearchResultItemExtraField extraField = _searchResultItem.ExtraFields.FirstOrDefault(i => i.MailField == mailFieldViewSettings.Field);
                    return extraField?.Value as DateTime?;
                }
            }

            // No kind matched, so TryCreateEvent falls back to the creation date.
            return null;
        }
    }
}
