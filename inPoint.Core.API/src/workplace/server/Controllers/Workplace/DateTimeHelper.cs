using System;

namespace workplace.server.Controllers.Workplace
{
    /// <summary>
    /// Dates as tokens and calendar filters keep them: UTC, whole seconds. An Unspecified value is
    /// taken as local time.
    /// </summary>
    public static partial class DateTimeHelper
    {
        public static DateTime Normalize(DateTime value)
        {
            DateTime utc = value.Kind == DateTimeKind.Utc ? value
                : (value.Kind == DateTimeKind.Unspecified ? DateTime.SpecifyKind(value, DateTimeKind.Local) : value).ToUniversalTime();
            return new DateTime(utc.Ticks - utc.Ticks % TimeSpan.TicksPerSecond, DateTimeKind.Utc);
        }

        public static DateTime? Normalize(DateTime? value)
        {
            return value.HasValue ? Normalize(value.Value) : (DateTime?)null;
        }
    }
}
