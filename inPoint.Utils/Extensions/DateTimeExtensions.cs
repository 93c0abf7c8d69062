using System;

namespace inPoint.Utils.Extensions
{
    /// <summary>
    /// Date conversions for values whose DateTime.Kind may be unset: the given kind is what an
    /// Unspecified value is taken to be.
    /// </summary>
    public static partial class DateTimeExtensions
    {
        /// <summary>
        /// The value in UTC; an Unspecified value is first read as <paramref name="kindIfUnspecified"/>.
        /// </summary>
        public static DateTime ToUTC(this DateTime value, DateTimeKind kindIfUnspecified)
        {
            DateTime withKind = value.Kind == DateTimeKind.Unspecified ? DateTime.SpecifyKind(value, kindIfUnspecified) : value;
            return withKind.Kind == DateTimeKind.Utc ? withKind : withKind.ToUniversalTime();
        }

        public static DateTime? ToUTC(this DateTime? value, DateTimeKind kindIfUnspecified)
        {
            return value.HasValue ? value.Value.ToUTC(kindIfUnspecified) : (DateTime?)null;
        }

        /// <summary>
        /// The same clock time marked with <paramref name="kind"/> (no conversion).
        /// </summary>
        public static DateTime SetDateTimeKind(this DateTime value, DateTimeKind kind)
        {
            return DateTime.SpecifyKind(value, kind);
        }

        public static DateTime? SetDateTimeKind(this DateTime? value, DateTimeKind kind)
        {
            return value.HasValue ? DateTime.SpecifyKind(value.Value, kind) : (DateTime?)null;
        }
    }
}
