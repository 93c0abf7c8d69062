using System;
using System.Globalization;
using System.Linq;
using Nornenia.Unify.Common;

namespace inPoint.Core.API
{
    /// <summary>Display rules of the custom field formats.</summary>
    public static partial class CustomFormatsExtensions
    {
        /// <summary>True when the format is one of <paramref name="formats"/>.</summary>
        public static bool IsAny(this CustomFormats format, params CustomFormats[] formats)
        {
            return formats != null && formats.Contains(format);
        }

        /// <summary>
        /// The value as shown to users in the current culture: dates and times after the format,
        /// check boxes as yes/no, anything else as its text; null as null.
        /// </summary>
        public static string FormattedValue(this CustomFormats format, object value)
        {
            if (value == null)
                return null;

            CultureInfo culture = CultureInfo.CurrentCulture;
            if (value is DateTime date)
            {
                switch (format)
                {
                    case CustomFormats.OnlyDate: return date.ToString("d", culture);
                    case CustomFormats.Time: return date.ToString("t", culture);
                    case CustomFormats.TimeHMS: return date.ToString("T", culture);
                    default: return date.ToString("g", culture);
                }
            }

            if (format == CustomFormats.Checkbox)
            {
                if (value is bool flag)
                    return flag ? "yes" : "no";
                if (value is IConvertible convertible)
                {
                    try
                    {
                        return convertible.ToDecimal(culture) != 0 ? "yes" : "no";
                    }
                    catch (FormatException)
                    {
                    }
                    catch (InvalidCastException)
                    {
                    }
                }
            }

            return value is IFormattable formattable ? formattable.ToString(null, culture) : value.ToString();
        }
    }
}
