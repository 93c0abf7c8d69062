using System;
using System.Runtime.Serialization;

namespace Nornenia.Archive.Jobs
{
    /// <summary>
    /// When a job may run: on <see cref="ScheduleDays"/> between <see cref="StartTime"/> and
    /// <see cref="StopTime"/> (inclusive, to the minute), repeated every <see cref="RecurSeconds"/>
    /// (0: run once in the window).
    /// </summary>
    [DataContract]
    public partial class DailySchedule
    {
        [DataMember]
        public int RecurSeconds { get; set; }

        [DataMember]
        public Days ScheduleDays { get; set; }

        [DataMember]
        public Time StartTime { get; set; }

        [DataMember]
        public Time StopTime { get; set; }

        /// <summary>
        /// True when <paramref name="when"/> falls on a scheduled day inside the time window.
        /// A window whose stop lies before its start runs over midnight (e.g. 22:00-02:00); the part
        /// after midnight belongs to the day the window started on.
        /// </summary>
        public bool IsInWindow(DateTime when)
        {
            var now = new Time(when.Hour, when.Minute);
            if (StartTime.CompareTo(StopTime) <= 0)
            {
                return HasDay(when.DayOfWeek) && now.CompareTo(StartTime) >= 0 && now.CompareTo(StopTime) <= 0;
            }

            if (now.CompareTo(StartTime) >= 0)
                return HasDay(when.DayOfWeek);
            if (now.CompareTo(StopTime) <= 0)
                return HasDay(when.AddDays(-1).DayOfWeek);
            return false;
        }

        public bool HasDay(DayOfWeek day)
        {
            // DayOfWeek counts from Sunday = 0, Days from Monday = 1.
            Days flag = day == DayOfWeek.Sunday ? Days.Sunday : (Days)(1 << ((int)day - 1));
            return (ScheduleDays & flag) != 0;
        }
    }
}
