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
    internal abstract partial class cc131ae9347db65bcc6d8a957cb758a9f : SomethingNotificationUriBuilder
    {
        protected cc131ae9347db65bcc6d8a957cb758a9f(c4f7758c02188ebfe6d0e9522d376b413 provider, Func<string, Uri> getUriFromItemUri, Func<string, Uri> getAlternateUri, ILogger logger)
            : base(provider?.Env, getUriFromItemUri, getAlternateUri, logger)
        {
        }

        /// <summary>The calendar event of the entry, or null when it has none.</summary>
        public abstract CalendarEvent cc6d9860e9625b51fe9291e4b050e02ce(CancellationToken cancellationToken);

        public override CalendarEvent Create(CancellationToken clientAbortedToken) => cc6d9860e9625b51fe9291e4b050e02ce(clientAbortedToken);

        /// <summary>Details (full name, e-mail) of a user.</summary>
        protected UserDetails ce35a8d3fb5be7ac7a56b891c5bb2aa7f(int userId) => GetUserDetails(userId);

        /// <summary>The user's mailto: address, or null.</summary>
        protected Uri c9d91b015688da81a6310085799d31c72(int userId) => GetUserEmailAsUri(userId);

        /// <summary>iCalendar priority of a reminder priority.</summary>
        protected static int c0fb4ef1d50460a62f1d1c3e82355e7ae(ReminderPriority priority) => GetReminderTime(priority);

        /// <summary>Breadcrumb (path) of an item.</summary>
        protected string c3b2334c874dc433fd60c03bee7282894(string itemUri) => GetUnifyBreadcrumb(itemUri);
    }
}
