/*
 * A time of day to the minute for schedule windows, range-checked when constructed and ordered by
 * minutes since midnight; DailySchedule.IsInWindow compares the current hour and minute against
 * its start and stop.
 */
using System;
using System.Runtime.Serialization;

namespace Nornenia.Archive.Jobs
{
    /// <summary>A time of day (hours and minutes) of a <see cref="DailySchedule"/>.</summary>
    [DataContract]
    public partial struct Time : IComparable<Time>
    {
        public Time(int hour, int minute)
        {
            if (hour < 0 || hour > 23)
                throw new ArgumentOutOfRangeException(nameof(hour));
            if (minute < 0 || minute > 59)
                throw new ArgumentOutOfRangeException(nameof(minute));
            Hour = hour;
            Minute = minute;
        }

        /// <summary>
        /// Only the constructor checks ranges; the setters and data-contract deserialisation assign
        /// values as given.
        /// </summary>
        [DataMember]
        public int Hour { get; set; }

        [DataMember]
        public int Minute { get; set; }

        public TimeSpan ToTimeSpan()
        {
            return new TimeSpan(Hour, Minute, 0);
        }

        public int CompareTo(Time other)
        {
            // Total minutes decide the order: 09:30 is 570 and 10:05 is 605, so 09:30 sorts first.
            return (Hour * 60 + Minute).CompareTo(other.Hour * 60 + other.Minute);
        }

        public override string ToString()
        {
            return string.Format("{0:00}:{1:00}", Hour, Minute);
        }
    }
}
