using System;
using System.Threading;
using A;
using Ical.Net.CalendarComponents;
using Microsoft.Extensions.Logging;
using Nornenia.Unify.Common;

namespace inPoint.Core.API.Calendar
{
    /// <summary>
    /// Calendar event of one shared document or folder; <see cref="ShowDate"/> (the day it was
    /// shared) decides whether it falls into the token's period.
    /// </summary>
    internal partial class CalendarEventSharedBuilder
    {
        private readonly ShareCalendarItem _item;

        public CalendarEventSharedBuilder(DocumentWithShareInfo documentShare, bool my, CalendarConfig config, CalendarTokenContext context, Func<string, Uri> getUriFromItemUri, Func<string, Uri> getAlternateUri, ILogger logger)
        {
            _item = new ShareCalendarItem(documentShare, my, config, new ShareCalendarItemProvider(context), getUriFromItemUri, getAlternateUri, logger);
            ShowDate = documentShare?.ShareInfo?.CreatedOn;
        }

        public CalendarEventSharedBuilder(ElementWithShareInfo elementShare, bool my, CalendarConfig config, CalendarTokenContext context, Func<string, Uri> getUriFromItemUri, Func<string, Uri> getAlternateUri, ILogger logger)
        {
            _item = new ShareCalendarItem(elementShare, my, config, new ShareCalendarItemProvider(context), getUriFromItemUri, getAlternateUri, logger);
            ShowDate = elementShare?.ShareInfo?.CreatedOn;
        }

        public DateTime? ShowDate { get; }

        public CalendarEvent Build(CancellationToken cancellationToken) => _item.TryCreateEvent(cancellationToken);
    }
}
