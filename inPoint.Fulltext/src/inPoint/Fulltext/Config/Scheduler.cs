/*
 * Describes a daily time window in which an indexer may run, with its repeat interval. IsInRange
 * parses the HH:mm bounds on every call and compares them with the time of day. AllDayScheduler
 * gives a new instance of the whole-day window each time it is read.
 */
using System;
using System.Configuration;
using Nornenia.Config;

namespace inPoint.Fulltext.Config
{
    /// <summary>
    /// A time window of the day ("from"/"to", HH:mm; "to" before "from" spans midnight) in which an
    /// indexer runs every "recurMinutes" minutes.
    /// </summary>
    public class Scheduler : ConfigurationElementForCollection
    {
        [ConfigurationProperty("name", IsRequired = false, DefaultValue = "")]
        public string Name
        {
            get { return (string)this["name"]; }
            set { this["name"] = value; }
        }

        [ConfigurationProperty("from", IsRequired = false, DefaultValue = "00:00")]
        public string From
        {
            get { return (string)this["from"]; }
            set { this["from"] = value; }
        }

        /// <summary>
        /// The default "24:00" parses to a span of one whole day, which is above every time of day,
        /// so a window ending there includes 23:59.
        /// </summary>
        [ConfigurationProperty("to", IsRequired = false, DefaultValue = "24:00")]
        public string To
        {
            get { return (string)this["to"]; }
            set { this["to"] = value; }
        }

        [ConfigurationProperty("recurMinutes", IsRequired = false, DefaultValue = 1)]
        public int RecurMinutes
        {
            get { return (int)this["recurMinutes"]; }
            set { this["recurMinutes"] = value; }
        }

        public TimeSpan RecurTimeSpan { get { return TimeSpan.FromMinutes(RecurMinutes); } }

        /// <summary>Runs all day, once a minute: used when an indexer configures no scheduler.</summary>
        public static Scheduler AllDayScheduler
        {
            get { return new Scheduler { Name = "AllDay", From = "00:00", To = "24:00", RecurMinutes = 1 }; }
        }

        /// <summary>
        /// Splits on ':' with no range checks: "7" gives 07:00, null or empty gives zero, and a
        /// non-number makes int.Parse throw FormatException.
        /// </summary>
        static TimeSpan ParseTime(string text)
        {
            if (string.IsNullOrEmpty(text))
                return TimeSpan.Zero;
            string[] parts = text.Split(':');
            int h = int.Parse(parts[0]);
            int m = parts.Length > 1 ? int.Parse(parts[1]) : 0;
            return new TimeSpan(h, m, 0);
        }

        public bool IsInRange(DateTime when)
        {
            TimeSpan from = ParseTime(From);
            TimeSpan to = ParseTime(To);
            TimeSpan t = when.TimeOfDay;
            // Example: from 22:00 and to 06:00 fail this test, so 23:30 and 05:00 are in range and
            // 12:00 is not; equal bounds give an empty window.
            if (from <= to)
                return t >= from && t < to;
            return t >= from || t < to;
        }

        public override object GetElementKey()
        {
            return Name + "|" + From + "|" + To;
        }
    }
}
