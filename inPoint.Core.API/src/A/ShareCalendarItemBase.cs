using System;
using System.Threading;
using Ical.Net.CalendarComponents;
using Microsoft.Extensions.Logging;
using Nornenia.API;
using Nornenia.Unify.Common;
using workplace.server.usermodule;

namespace A
{
    /// <summary>
    /// Base of the shared-item calendar entries (A.ShareCalendarItem): the lookups of
    /// <see cref="SomethingNotificationUriBuilder"/> under the names the entry calls.
    /// </summary>
    internal abstract partial class ShareCalendarItemBase : SomethingNotificationUriBuilder
    {
        protected ShareCalendarItemBase(ShareCalendarItemProvider provider, Func<string, Uri> getUriFromItemUri, Func<string, Uri> getAlternateUri, ILogger logger)
            : base(provider?.Env, getUriFromItemUri, getAlternateUri, logger)
        {
        }

        /// <summary>The calendar event of the entry, or null when it has none.</summary>
        public abstract CalendarEvent TryCreateEvent(CancellationToken cancellationToken);

        public override CalendarEvent Create(CancellationToken clientAbortedToken) => TryCreateEvent(clientAbortedToken);

        /// <summary>Details (full name, e-mail) of a user.</summary>
        protected UserDetails GetUserDetailsById(int userId) => GetUserDetails(userId);

        /// <summary>The user's mailto: address, or null.</summary>
        protected Uri GetUserMailtoUri(int userId) => GetUserEmailAsUri(userId);

        /// <summary>iCalendar priority of a reminder priority.</summary>
        protected static int GetPriority(ReminderPriority priority) => GetICalendarPriority(priority);

        /// <summary>Breadcrumb (path) of an item.</summary>
        protected string GetBreadcrumb(string itemUri) => GetUnifyBreadcrumb(itemUri);
    }
}
