using System;
using System.Collections;
using System.Globalization;
using System.Linq;

namespace inPoint.Utils
{
    /// <summary>Texts of values for messages and for placeholder values.</summary>
    public static partial class FormatExtensions
    {
        /// <summary>
        /// The value as text: "null" for null, a string as it is, a date in ISO form
        /// (yyyy-MM-ddTHH:mm:ss, with fractions when present), other formattable values (numbers ...)
        /// in the invariant culture, a sequence as "[a, b]" with its items formatted the same way.
        /// </summary>
        public static string FormatValue(this object value)
        {
            if (value == null)
            {
                return "null";
            }
            string text = value as string;
            if (text != null)
            {
                return text;
            }
            if (value is DateTime)
            {
                DateTime date = (DateTime)value;
                string format = date.Millisecond == 0 && date.Ticks % TimeSpan.TicksPerSecond == 0 ? "yyyy-MM-ddTHH:mm:ss" : "yyyy-MM-ddTHH:mm:ss.FFFFFFF";
                return date.ToString(format, CultureInfo.InvariantCulture);
            }
            if (value is DateTimeOffset)
            {
                return ((DateTimeOffset)value).ToString("yyyy-MM-ddTHH:mm:ss.FFFFFFFzzz", CultureInfo.InvariantCulture);
            }
            IFormattable formattable = value as IFormattable;
            if (formattable != null)
            {
                return formattable.ToString(null, CultureInfo.InvariantCulture);
            }
            IEnumerable sequence = value as IEnumerable;
            if (sequence != null)
            {
                return "[" + string.Join(", ", sequence.Cast<object>().Select(FormatValue)) + "]";
            }
            return value.ToString();
        }
    }
}
