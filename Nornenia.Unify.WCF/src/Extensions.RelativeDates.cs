/*
 * Turns a relative date choice into an inclusive start and end moment. The first overload passes
 * DateTime.Today to the second, which can be given any day. The switch picks the first and last
 * calendar day of the range, and one shared final step turns that last day into its last tick.
 */
using System;
using Nornenia.Unify.Common;

namespace Nornenia.Unify.WCF
{
    public static partial class Extensions
    {
        /// <summary>
        /// The range of a <see cref="RelativeDate"/> as of today (server local date): from the first
        /// moment of its first day to the last moment (one tick before midnight) of its last day. Weeks
        /// start on Monday; the "Past" ranges include today.
        /// </summary>
        public static void ResolveRelativeDate(RelativeDate relativeDate, out DateTime dateFrom, out DateTime dateTo)
        {
            ResolveRelativeDate(relativeDate, DateTime.Today, out dateFrom, out dateTo);
        }

        /// <summary><see cref="ResolveRelativeDate(RelativeDate, out DateTime, out DateTime)"/> as of <paramref name="today"/>.</summary>
        public static void ResolveRelativeDate(RelativeDate relativeDate, DateTime today, out DateTime dateFrom, out DateTime dateTo)
        {
            // Drops the time part, so every start lands on midnight even when a caller passes a
            // moment within the day.
            today = today.Date;
            // DayOfWeek counts Sunday as 0, so adding 6 mod 7 gives the days since Monday: Sunday
            // gives 6 and goes back to the previous Monday, Monday gives 0.
            DateTime weekStart = today.AddDays(-(((int)today.DayOfWeek + 6) % 7));
            DateTime monthStart = new DateTime(today.Year, today.Month, 1);
            DateTime yearStart = new DateTime(today.Year, 1, 1);
            DateTime lastDay;
            switch (relativeDate)
            {
                case RelativeDate.Yesterday:
                    dateFrom = today.AddDays(-1);
                    lastDay = dateFrom;
                    break;
                case RelativeDate.ThisWeek:
                    dateFrom = weekStart;
                    lastDay = weekStart.AddDays(6);
                    break;
                case RelativeDate.LastWeek:
                    dateFrom = weekStart.AddDays(-7);
                    lastDay = weekStart.AddDays(-1);
                    break;
                case RelativeDate.ThisMonth:
                    dateFrom = monthStart;
                    // The last day of the month is the day before the next month's first: for
                    // February 2024, March 1 minus one day is February 29.
                    lastDay = monthStart.AddMonths(1).AddDays(-1);
                    break;
                case RelativeDate.LastMonth:
                    dateFrom = monthStart.AddMonths(-1);
                    lastDay = monthStart.AddDays(-1);
                    break;
                case RelativeDate.ThisYear:
                    dateFrom = yearStart;
                    lastDay = yearStart.AddYears(1).AddDays(-1);
                    break;
                case RelativeDate.LastYear:
                    dateFrom = yearStart.AddYears(-1);
                    lastDay = yearStart.AddDays(-1);
                    break;
                case RelativeDate.Past7Days:
                    // Counting today, going back 6 days spans 7 days; the 30 and 365 day cases use
                    // the same one-less offset.
                    dateFrom = today.AddDays(-6);
                    lastDay = today;
                    break;
                case RelativeDate.Past30Days:
                    dateFrom = today.AddDays(-29);
                    lastDay = today;
                    break;
                case RelativeDate.Past365Days:
                    dateFrom = today.AddDays(-364);
                    lastDay = today;
                    break;
                case RelativeDate.Today:
                    dateFrom = today;
                    lastDay = today;
                    break;
                default:
                    // Values without a case throw rather than yield an empty or open range.
                    throw new ArgumentOutOfRangeException(nameof(relativeDate), relativeDate, "unknown relative date");
            }
            // Adds a day, then removes one tick: a last day of March 31 gives March 31
            // 23:59:59.9999999, so comparisons with <= cover that whole day.
            dateTo = lastDay.AddDays(1).AddTicks(-1);
        }
    }
}
