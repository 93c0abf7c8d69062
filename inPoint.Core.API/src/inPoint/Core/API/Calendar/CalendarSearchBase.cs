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
    /// Base of calendar items made from search-form results: the shared lookups of
    /// <see cref="SomethingNotificationUriBuilder"/> under the names the search items use.
    /// </summary>
    internal abstract partial class CalendarSearchBase : SomethingNotificationUriBuilder
    {
        protected CalendarSearchBase(CalendarSearchCondition parameters, Func<string, Uri> getWebUriFromItemUri, Func<string, Uri> getUriFromItemUri, ILogger logger)
            : base(parameters?.Env, getUriFromItemUri, getWebUriFromItemUri, logger)
        {
        }

        public abstract CalendarEvent TryCreateEvent(CancellationToken cancellation);

        public override CalendarEvent Create(CancellationToken clientAbortedToken) => TryCreateEvent(clientAbortedToken);

        protected static DateTime? Normalize(DateTime? value) => CalendarDateHelper.Normalize(value);

        protected HierarchyItem LoadItem(string itemUri) => UnifyGetHierarchyItemByItemUri(itemUri);

        protected UserDetails GetUserByLogin(int userId) => GetUserDetails(userId);

        protected ElementFormat GetFormatById(int formatId) => GetUnifyElementFormat(formatId);

        protected string GetTemplateValue(SystemLocalization.DefaultCalendarTemplates template) => GetDefaultTemplateLoc(template);
    }
}
