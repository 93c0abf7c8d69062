/*
 * Week-day bit flags, Monday 1 to Sunday 64, combined into a schedule's day sets.
 */
using System;

namespace Nornenia.Archive.Jobs
{
    /// <summary>Week days of a <see cref="DailySchedule"/>.</summary>
    [Flags]
    public enum Days
    {
        None = 0,
        /// <summary>
        /// DailySchedule.HasDay maps DayOfWeek d to 1 &lt;&lt; (d - 1), so Saturday 6 gives 32.
        /// </summary>
        Monday = 1,
        Tuesday = 2,
        Wednesday = 4,
        Thursday = 8,
        Friday = 16,
        Saturday = 32,
        Sunday = 64,
        WorkDays = Monday | Tuesday | Wednesday | Thursday | Friday,
        Weekend = Saturday | Sunday,
        All = WorkDays | Weekend,
    }
}
