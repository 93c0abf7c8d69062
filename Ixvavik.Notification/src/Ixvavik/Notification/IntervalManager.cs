/*
 * Computes an interval's next delivery moment from outside the interval, and holds the Id value
 * that marks immediate delivery.
 */
using log4net;
using Nornenia.DB; using static Nornenia.DB.DBAccess;
using System;
using System.Linq;

namespace Ixvavik.Notification
{
    public class IntervalManager
    {
        public IntervalManager()
        {

        }

        /// <summary>
        /// Equals the Id for which IntervalDB skips parsing its day and hour strings and computing
        /// a delivery time.
        /// </summary>
        public static int ImmediatelyId = -1;

        /// <summary>
        /// Unlike IntervalDB.CalculateNextDelivery, this method does not sort the lists. It
        /// compares every not-yet-past time on today or a later weekday and keeps the smallest, so
        /// list order does not matter. Example: Hours {14:00, 09:00} at 08:00 still gives 09:00.
        /// The result is stored in interval.NextDelivery and also returned.
        /// </summary>
        public static DateTime CalculateNextDelivery(IntervalDB interval)
        {
            interval.NextDelivery = DateTime.MinValue;
            DateTime now = DateTime.Now;
            foreach (DayOfWeek d in interval.Days)
            {
                if (d >= now.DayOfWeek)
                {
                    int days = d - now.DayOfWeek;
                    foreach (TimeSpan t in interval.Hours)
                    {
                        DateTime next = new DateTime(now.Year, now.Month, now.Day,
                            t.Hours, t.Minutes, t.Seconds).AddDays(days);
                        if (next < now)
                            continue;
                        if (interval.NextDelivery == DateTime.MinValue || next < interval.NextDelivery)
                            interval.NextDelivery = next;
                    }
                }
            }
            // Fallback to the earliest listed day and hour of next week; Days and Hours must be
            // non-empty.
            if (interval.NextDelivery == DateTime.MinValue)
            {
                DayOfWeek day = interval.Days.Min();
                TimeSpan time = interval.Hours.Min();

                System.DayOfWeek START_OF_WEEK = System.DayOfWeek.Sunday;
                int offset = ((int)START_OF_WEEK) + (7 - (int)now.DayOfWeek);
                int days = offset + (int)day;

                interval.NextDelivery = new DateTime(now.Year, now.Month, now.Day, time.Hours, time.Minutes, time.Seconds).AddDays(days);
            }
            return interval.NextDelivery;
        }
    }
}
