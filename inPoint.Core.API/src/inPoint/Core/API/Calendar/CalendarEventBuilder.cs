using System;
using System.Threading;
using cyroRel.Core.API.Calendar.Rawcache;
using Ical.Net.CalendarComponents;
using Microsoft.Extensions.Logging;
using Nornenia.Unify.Common;

namespace inPoint.Core.API.Calendar
{
    /// <summary>Calendar event of one reminder (null when it lies outside the token's period).</summary>
    internal partial class CalendarEventBuilder
    {
        private readonly CalendarReminder _item;

        public CalendarEventBuilder(CalendarConfig config, Reminder reminder, CalendarTokenContext context, Func<string, Uri> getWebUriFromItemUri, Func<string, Uri> getUriFromItemUri, ILogger logger)
        {
            _item = new CalendarReminder(config, reminder, new Unify.ExportQuery(context), getWebUriFromItemUri, getUriFromItemUri, logger);
        }

        public CalendarEvent Build(CancellationToken cancellationToken) => _item.GetEvent(cancellationToken);
    }
}
