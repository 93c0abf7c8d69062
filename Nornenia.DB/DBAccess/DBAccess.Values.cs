/*
 * Turns raw column values from a data reader or DataRow into typed CLR values. Every public reader
 * overload hands its cell to ConvertValue, which returns the default for null or DBNull and passes
 * through a value already of type T. Otherwise it unwraps a nullable target and lets ChangeType
 * convert with the invariant culture, rethrowing any conversion error as one InvalidCastException
 * that names the value and the target. GetStringEnum instead goes through ParseEnum, which falls
 * back to the default rather than throwing.
 */
using System;
using System.Data;
using System.Globalization;

namespace Nornenia.DB
{
    public static partial class DBAccess
    {
        /// <summary>
        /// Converts a value read from the database to <typeparamref name="T"/>: null and DBNull give
        /// <paramref name="defaultValue"/>; numbers change their type (a decimal from Oracle or PostgreSQL NUMERIC becomes an int,
        /// 0/1 a bool), strings are parsed, an enum is read from its number or its name, and <c>T?</c> takes the value of T.
        /// </summary>
        public static T ConvertValue<T>(object value, T defaultValue)
        {
            if (value == null || value == DBNull.Value)
                return defaultValue;
            if (value is T typed)
                return typed;

            // For a nullable target the conversion runs on the underlying type, e.g. T = long?
            // converts to long, and the boxed long is cast back to long? on return.
            Type target = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            try
            {
                return (T)ChangeType(value, target);
            }
            catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is OverflowException || ex is ArgumentException)
            {
                throw new InvalidCastException($"Cannot convert the database value '{value}' ({value.GetType().Name}) to {typeof(T).Name}.", ex);
            }
        }

        public static T ConvertValue<T>(object value)
        {
            return ConvertValue(value, default(T));
        }

        /// <summary>Same as <see cref="ConvertValue{T}(object, T)"/> with default(T).</summary>
        public static T GetValue<T>(object value)
        {
            return ConvertValue(value, default(T));
        }

        /// <summary>Same as <see cref="ConvertValue{T}(object, T)"/>.</summary>
        public static T GetValue<T>(object value, T defaultValue)
        {
            return ConvertValue(value, defaultValue);
        }

        internal static object ChangeType(object value, Type target)
        {
            // Strings are formatted with the invariant culture, so 1.5m gives "1.5" and never
            // "1,5", whatever the thread culture.
            if (target == typeof(string))
                return value is DateTime dt ? dt.ToString(CultureInfo.InvariantCulture) : Convert.ToString(value, CultureInfo.InvariantCulture);
            if (target.IsEnum)
            {
                if (value is string s)
                    return Enum.Parse(target, s.Trim(), true);
                // A number is first brought to the enum's underlying type, so a NUMERIC 3m becomes
                // int 3 before Enum.ToObject; a number with no named member is kept as it is.
                return Enum.ToObject(target, Convert.ChangeType(value, Enum.GetUnderlyingType(target), CultureInfo.InvariantCulture));
            }
            if (target == typeof(bool))
            {
                if (value is string sb)
                {
                    sb = sb.Trim();
                    // "1", "Y" and "J" mean true, "0", "N" and blank text mean false; anything
                    // else goes to bool.Parse, which takes "true"/"false" and throws for e.g. "2".
                    if (sb == "1" || sb.Equals("Y", StringComparison.OrdinalIgnoreCase) || sb.Equals("J", StringComparison.OrdinalIgnoreCase))
                        return true;
                    if (sb == "0" || sb.Equals("N", StringComparison.OrdinalIgnoreCase) || sb.Length == 0)
                        return false;
                    return bool.Parse(sb);
                }
                // Any other value is read as a number and is true when not zero, so 1m, 2 and -1
                // give true and 0.0 gives false.
                return Convert.ToDecimal(value, CultureInfo.InvariantCulture) != 0m;
            }
            if (target == typeof(Guid))
                return value is byte[] bytes ? new Guid(bytes) : Guid.Parse(Convert.ToString(value, CultureInfo.InvariantCulture));
            if (target == typeof(TimeSpan))
                return value is string ts ? TimeSpan.Parse(ts, CultureInfo.InvariantCulture) : TimeSpan.FromTicks(Convert.ToInt64(value, CultureInfo.InvariantCulture));
            // Only the clock time of a DateTimeOffset is kept; the offset is dropped, not
            // converted to local or UTC.
            if (target == typeof(DateTime) && value is DateTimeOffset dto)
                return dto.DateTime;
            // A bool going to a non-bool type is sent on as the int 1 or 0, so true to decimal
            // gives 1m and false to long gives 0L.
            if (value is bool b && target != typeof(object))
                return Convert.ChangeType(b ? 1 : 0, target, CultureInfo.InvariantCulture);
            // All remaining cases rely on IConvertible; a decimal going to int is rounded to the
            // nearest even integer, e.g. 2.5m gives 2, and a value out of range throws
            // OverflowException.
            return Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
        }

        #region Reading a record

        /// <summary>
        /// These overloads only read the cell by index or column name and pass it on; an unknown
        /// column fails in the reader or row before any conversion.
        /// </summary>
        public static T ConvertValue<T>(IDataRecord record, int index, T defaultValue)
        {
            return ConvertValue(record.GetValue(index), defaultValue);
        }

        public static T ConvertValue<T>(IDataRecord record, int index)
        {
            return ConvertValue(record.GetValue(index), default(T));
        }

        public static T ConvertValue<T>(IDataRecord record, string column, T defaultValue)
        {
            return ConvertValue(record[column], defaultValue);
        }

        public static T ConvertValue<T>(IDataRecord record, string column)
        {
            return ConvertValue(record[column], default(T));
        }

        public static T ConvertValue<T>(DataRow row, string column, T defaultValue)
        {
            return ConvertValue(row[column], defaultValue);
        }

        public static T ConvertValue<T>(DataRow row, string column)
        {
            return ConvertValue(row[column], default(T));
        }

        public static T ConvertValue<T>(DataRow row, int index, T defaultValue)
        {
            return ConvertValue(row[index], defaultValue);
        }

        public static T ConvertValue<T>(DataRow row, int index)
        {
            return ConvertValue(row[index], default(T));
        }

        /// <summary>
        /// The value of a column as <typeparamref name="T"/> without number conversion beyond a plain cast:
        /// null/DBNull give <paramref name="defaultValue"/>, strings are trimmed of nothing.
        /// </summary>
        public static T GetValue<T>(IDataRecord record, int index, T defaultValue)
        {
            // Goes through ConvertValue, so the same number, string and enum conversions apply as
            // in the ConvertValue overloads.
            return ConvertValue(record.GetValue(index), defaultValue);
        }

        public static T GetValue<T>(IDataRecord record, int index)
        {
            return ConvertValue(record.GetValue(index), default(T));
        }

        public static T GetValue<T>(IDataRecord record, string column, T defaultValue)
        {
            return ConvertValue(record[column], defaultValue);
        }

        public static T GetValue<T>(IDataRecord record, string column)
        {
            return ConvertValue(record[column], default(T));
        }

        public static T GetValue<T>(DataRow row, string column, T defaultValue)
        {
            return ConvertValue(row[column], defaultValue);
        }

        public static T GetValue<T>(DataRow row, string column)
        {
            return ConvertValue(row[column], default(T));
        }

        public static T GetValue<T>(DataRow row, int index, T defaultValue)
        {
            return ConvertValue(row[index], defaultValue);
        }

        public static T GetValue<T>(DataRow row, int index)
        {
            return ConvertValue(row[index], default(T));
        }

        /// <summary>A number column as int (Oracle and PostgreSQL NUMERIC come as decimal); DBNull gives <paramref name="defaultValue"/>.</summary>
        public static int ReadNumeric(IDataRecord record, int index, int defaultValue)
        {
            // T is int here, so a decimal from NUMERIC is rounded by ChangeType, e.g. 7.0m gives 7
            // and 7.5m gives 8; a value beyond the int range ends in InvalidCastException.
            return ConvertValue(record.GetValue(index), defaultValue);
        }

        public static int ReadNumeric(IDataRecord record, int index)
        {
            return ReadNumeric(record, index, 0);
        }

        /// <summary>An enum stored as its name (or number); empty or unknown text gives <paramref name="defaultValue"/>.</summary>
        public static T GetStringEnum<T>(IDataRecord record, int index, T defaultValue) where T : struct
        {
            return ParseEnum(record.GetValue(index), defaultValue);
        }

        public static T GetStringEnum<T>(IDataRecord record, string column, T defaultValue) where T : struct
        {
            return ParseEnum(record[column], defaultValue);
        }

        private static T ParseEnum<T>(object value, T defaultValue) where T : struct
        {
            if (value == null || value == DBNull.Value)
                return defaultValue;
            // Every value, numbers included, is first turned into trimmed text, so " Open " is
            // matched as "Open".
            string s = Convert.ToString(value, CultureInfo.InvariantCulture).Trim();
            if (s.Length == 0)
                return defaultValue;
            // Unknown text gives the default instead of throwing; a numeric string is still
            // accepted by Enum.TryParse even when no member has that value.
            return Enum.TryParse(s, true, out T result) ? result : defaultValue;
        }

        #endregion
    }
}
