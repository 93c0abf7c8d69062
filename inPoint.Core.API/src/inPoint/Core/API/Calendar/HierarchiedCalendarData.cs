using System;
using System.Threading;
using Ical.Net.CalendarComponents;
using Microsoft.Extensions.Logging;
using Nornenia.API;
using Nornenia.Unify.Common;
using workplace.server.usermodule;

namespace inPoint.Core.API.Calendar
{
    /// <summary>
    /// Base of calendar items made from one hierarchy item (reminders): the shared lookups of
    /// <see cref="SomethingNotificationUriBuilder"/> under the names the items use.
    /// </summary>
    internal abstract partial class HierarchiedCalendarData : SomethingNotificationUriBuilder
    {
        protected HierarchiedCalendarData(Unify.ExportQuery query, Func<string, Uri> getWebUriFromItemUri, Func<string, Uri> getUriFromItemUri, ILogger logger)
            : base(query?.Env, getUriFromItemUri, getWebUriFromItemUri, logger)
        {
        }

        public abstract CalendarEvent GetEvent(CancellationToken ct);

        public override CalendarEvent Create(CancellationToken clientAbortedToken) => GetEvent(clientAbortedToken);

        protected HierarchyItem _getHierarchyItem(string itemUri) => UnifyGetHierarchyItemByItemUri(itemUri);

        protected ElementFormat _getFormatFromFormatId(int formatId) => GetUnifyElementFormat(formatId);

        protected ElementFormat _getFormatFromFormatId(string itemUri) => GetUnifyElementFormat(itemUri);

        protected UserDetails _getUser(int userId) => GetUserDetails(userId);

        protected UserDetails _getBaseUser(int userId) => GetUserDetails(userId);

        protected Uri _generateUserUri(int userId) => GetUserEmailAsUri(userId);

        protected static DateTime ToUtc(DateTime value) => ToUTC(value);

        protected static int ConvertPriority(ReminderPriority priority) => GetICalendarPriority(priority);

        protected string GetTemplate(SystemLocalization.DefaultCalendarTemplates template) => GetDefaultTemplateLoc(template);

        protected string BreadCrumb(string itemUri) => GetUnifyBreadcrumb(itemUri);
    }
}
