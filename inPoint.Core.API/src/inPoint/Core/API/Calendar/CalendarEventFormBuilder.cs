using System;
using System.Threading;
using Ical.Net.CalendarComponents;
using Microsoft.Extensions.Logging;
using Nornenia.Unify.Common;

namespace inPoint.Core.API.Calendar
{
    /// <summary>Calendar event of one search-form result (null when it has no date in the period).</summary>
    internal partial class CalendarEventFormBuilder
    {
        private readonly Calendar_Search _item;

        public CalendarEventFormBuilder(CalendarConfig config, SearchResultItem searchResultItem, CalendarTokenContext context, Func<string, Uri> getWebUriFromItemUri, Func<string, Uri> getUriFromItemUri, ILogger logger)
        {
            _item = new Calendar_Search(config, searchResultItem, new CalendarSearchCondition(context), getWebUriFromItemUri, getUriFromItemUri, logger);
        }

        public CalendarEvent Build(CancellationToken cancellationToken) => _item.TryCreateEvent(cancellationToken);
    }
}
