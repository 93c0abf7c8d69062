using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Nornenia.API;
using Nornenia.Unify.Common;

namespace inPoint.Core.API.Calendar
{
    /// <summary>
    /// Placeholders of the calendar texts: "{Name}" in a template is replaced by the token of that
    /// name; unknown placeholders stay as written.
    /// </summary>
    internal static partial class CalendarHelper
    {
        public static string FormatTemplate(string template, (string, string)[] tokens, ElementFormat format, HierarchyItem item)
            => FormatTemplate(template, tokens, format, item, '{', '}');

        /// <summary>
        /// Replaces open + name + close by the token's value (null as empty text). The format and
        /// item are those the tokens were read from.
        /// </summary>
        public static string FormatTemplate(string template, (string, string)[] tokens, ElementFormat format, HierarchyItem item, char open, char close)
        {
            if (string.IsNullOrEmpty(template) || tokens == null)
                return template;

            var result = new StringBuilder(template);
            foreach ((string name, string value) in tokens)
            {
                if (string.IsNullOrEmpty(name))
                    continue;
                result.Replace(open + name + close, value ?? string.Empty);
            }
            return result.ToString();
        }

        public static (string, string)[] ReminderTokens(Reminder reminder, string url, UserDetails creator)
        {
            return new (string, string)[]
            {
                ("Reason", reminder?.Reason),
                ("BreadCrumb", reminder?.Breadcrumb),
                ("Url", url),
                ("ItemUri", reminder?.ItemUri),
                ("Date", reminder == null ? null : reminder.ReminderDate.ToString("g", CultureInfo.CurrentCulture)),
                ("Priority", reminder?.Priority.ToString()),
                ("Creator", string.IsNullOrEmpty(reminder?.CreatorUserDisplayName) ? creator?.FullName : reminder.CreatorUserDisplayName),
                ("CreatorEmail", creator?.Email),
                ("Recipient", reminder?.RecipientDisplayName),
            };
        }

        public static (string, string)[] SearchFromTokens(SearchResultItem item, string url, string author, string email, DateTime date, string reason, Dictionary<string, string> extraInfo)
        {
            var tokens = new List<(string, string)>
            {
                ("Reason", reason ?? item?.Title),
                ("Type", reason),
                ("Title", item?.Title),
                ("BreadCrumb", item?.Breadcrumb),
                ("Url", url),
                ("ItemUri", item?.ItemUri),
                ("Author", author),
                ("Email", email),
                ("Date", date.ToString("g", CultureInfo.CurrentCulture)),
                ("Fields", extraInfo == null ? null : string.Join("\r\n", extraInfo.Select(p => p.Key.Substring(p.Key.IndexOf('.') + 1) + ": " + p.Value))),
            };
            if (extraInfo != null)
                tokens.AddRange(extraInfo.Select(p => (p.Key, p.Value)));
            return tokens.ToArray();
        }
    }
}
