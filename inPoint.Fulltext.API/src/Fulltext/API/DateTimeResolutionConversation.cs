namespace inPoint.Fulltext.API
{
    using System;

    public enum DateTimeResolution
    {
        /// <summary>
        /// Each value is the interval length in seconds, which Truncate turns into ticks.
        /// </summary>
        Truncate_1min = 60,
        Truncate_5min = 300,
        Truncate_10min = 600,
        Truncate_15min = 900,
        Truncate_30min = 1800,
        QuaterHour = Truncate_15min,
        Day = 86400
    }

    /* Helper Klasse zur Konvertierung von Zeitstempeln */
    public class DateTimeResolutionConversation
    {
        /// <summary>        
        /// Truncate the date's resolution bei reducing accuracy of 
        /// time stamp from maximum to given resolution
        /// </summary>
        /// <param name="date"></param>
        public static DateTime Truncate(DateTime date, DateTimeResolution dtResolution)
        {
            // each second has Ticks 10,000,000 Ticks
            long dtFactor = (int)dtResolution * 10000000L;
            // Integer division rounds down to the interval start, for example 10:07:42 with
            // Truncate_5min gives 10:05:00; Kind is kept.
            return new DateTime(date.Ticks / dtFactor * dtFactor, date.Kind);
        }

        /// <summary>
        /// Truncate the date sec resolution
        /// </summary>
        /// <param name="date"></param>
        public static DateTime TruncateToSecond(DateTime date)
        {
            // each second has Ticks 10,000,000 Ticks
            return new DateTime(date.Ticks / (long)(1000 * 10000) * (long)(1000 * 10000), date.Kind);
        }
    }
}
