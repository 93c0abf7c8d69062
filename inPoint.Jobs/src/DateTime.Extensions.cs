/*
 * Relabels dates of unspecified kind as UTC without shifting the clock value, while Local and Utc
 * dates pass through unchanged.
 */
using System;

namespace inPoint.Jobs
{
    public static class DateTimeExtension
    {
        public static DateTime GetDateAsUtc(this DateTime dateTime)
        {
            if (dateTime.Kind == DateTimeKind.Unspecified)
            {
                return DateTime.SpecifyKind(dateTime, DateTimeKind.Utc);
            }

            return dateTime;
        }

        /// <summary>
        /// Null stays null, and a value goes through the non-nullable overload.
        /// </summary>
        public static DateTime? GetDateAsUtc(this DateTime? dateTime)
        {
            if (dateTime.HasValue)
            {
                return dateTime.Value.GetDateAsUtc();
            }

            return null;
        }
    }
}
