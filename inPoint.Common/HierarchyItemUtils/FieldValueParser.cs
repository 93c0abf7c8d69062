/*
 * Converts incoming field values, which may be plain objects or Json.NET tokens, into the types
 * their fields hold, and flags whether each field may be written. Parse first unwraps a token,
 * then chooses the conversion by the prefix of the field name. The number and date helpers turn
 * unusable input into an ArgumentException that names the field's common name.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;
using Nornenia.Unify.Common;

namespace inPoint.Common.HierarchyItemUtils
{
    /// <summary>
    /// The conversion rules shared by <see cref="ElementFieldParser"/> and <see cref="DocumentFieldParser"/>.
    /// Fields are told apart by their names: TextExField* hold text, NumberExField* a decimal,
    /// DateTimeExField* a date and time. The extra fields and the name fields (Name, WebDavName,
    /// Description) may be written; every other field is read-only, and its value is passed on
    /// unchanged so that a caller can check that it is not changed.
    /// </summary>
    public static partial class FieldValueParser
    {
        private static readonly string[] WritableNames = { "Name", "WebDavName", "Description" };

        public static FieldResult Parse(string fieldName, string commonName, object value)
        {
            object plain = Unwrap(value);
            // The prefix checks are ordinal and case-sensitive. A name that matches none of them
            // and is not in WritableNames falls through to the read-only result.
            if (fieldName.StartsWith("TextExField", StringComparison.Ordinal))
            {
                return new FieldResult(plain == null ? null : Convert.ToString(plain, CultureInfo.InvariantCulture), true);
            }
            if (fieldName.StartsWith("NumberExField", StringComparison.Ordinal))
            {
                return new FieldResult(ToDecimal(plain, commonName), true);
            }
            if (fieldName.StartsWith("DateTimeExField", StringComparison.Ordinal))
            {
                return new FieldResult(ToDateTime(plain, commonName), true);
            }
            // This is an exact, case-sensitive match, so "name" counts as read-only.
            if (WritableNames.Contains(fieldName))
            {
                return new FieldResult(plain == null ? null : Convert.ToString(plain, CultureInfo.InvariantCulture), true);
            }
            return new FieldResult(plain, false);
        }

        /// <summary>The settings whose common name (or else column name) is <paramref name="name"/>, ignoring case.</summary>
        public static T FindByName<T>(IEnumerable<T> settings, string name) where T : FieldViewSettings
        {
            if (settings == null || string.IsNullOrEmpty(name))
            {
                return null;
            }
            // Null entries are dropped, and the list is built once so both passes see the same
            // items. A common-name match anywhere wins over an earlier column-name match.
            List<T> list = settings.Where(s => s != null).ToList();
            return list.FirstOrDefault(s => string.Equals(s.CommonName, name, StringComparison.OrdinalIgnoreCase))
                ?? list.FirstOrDefault(s => string.Equals(s.ColumnName, name, StringComparison.OrdinalIgnoreCase));
        }

        private static object Unwrap(object value)
        {
            JToken token = value as JToken;
            if (token == null)
            {
                return value;
            }
            if (token.Type == JTokenType.Null || token.Type == JTokenType.Undefined)
            {
                return null;
            }
            JValue jvalue = token as JValue;
            // A JValue yields its stored CLR value, such as a string, long, double or bool. An
            // object or array yields its JSON text, which a text field keeps as it is.
            return jvalue != null ? jvalue.Value : token.ToString();
        }

        private static decimal? ToDecimal(object value, string commonName)
        {
            if (value == null || (value is string && string.IsNullOrWhiteSpace((string)value)))
            {
                return null;
            }
            try
            {
                string text = value as string;
                // Strings are parsed with NumberStyles.Number in the invariant culture, so
                // "1,234.50" gives 1234.50 and " 7 " gives 7. Other values, such as a long or a
                // double, go through Convert.ToDecimal.
                return text != null
                    ? decimal.Parse(text.Trim(), NumberStyles.Number, CultureInfo.InvariantCulture)
                    : Convert.ToDecimal(value, CultureInfo.InvariantCulture);
            }
            catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is OverflowException)
            {
                // Only format, cast and overflow failures are rewrapped; any other exception
                // passes through unchanged.
                throw new ArgumentException("The value '" + value + "' of field " + commonName + " is not a number.", ex);
            }
        }

        private static DateTime? ToDateTime(object value, string commonName)
        {
            if (value == null || (value is string && string.IsNullOrWhiteSpace((string)value)))
            {
                return null;
            }
            if (value is DateTime)
            {
                return (DateTime)value;
            }
            if (value is DateTimeOffset)
            {
                // An offset value is stored as its UTC time, and the offset itself is dropped.
                return ((DateTimeOffset)value).UtcDateTime;
            }
            DateTime parsed;
            string text = value as string;
            // RoundtripKind keeps the kind the text states: a trailing Z gives Utc, an offset
            // gives Local, and no zone gives Unspecified.
            if (text != null && DateTime.TryParse(text.Trim(), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out parsed))
            {
                return parsed;
            }
            // Values of any other type, such as numbers, also end here.
            throw new ArgumentException("The value '" + value + "' of field " + commonName + " is not a date.");
        }
    }
}
