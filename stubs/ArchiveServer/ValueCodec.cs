// Stand-in for the archive server (stubs/ArchiveServer): index values as text in arcstub_value.
using System;
using System.Globalization;

namespace Nornenia.ArchiveServer.Stub
{
    /// <summary>Writes index values as invariant text with their type name, and reads them back typed.</summary>
    internal static class ValueCodec
    {
        public static string NameOf(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            return type.IsEnum ? typeof(int).FullName : type.FullName;
        }

        public static Type TypeOf(string name)
        {
            return (string.IsNullOrEmpty(name) ? null : Type.GetType(name, false)) ?? typeof(object);
        }

        public static string Encode(object value)
        {
            if (value == null || value is DBNull)
            {
                return null;
            }
            if (value is DateTime)
            {
                return ((DateTime)value).ToString("o", CultureInfo.InvariantCulture);
            }
            if (value is byte[])
            {
                return Convert.ToBase64String((byte[])value);
            }
            if (value is Enum)
            {
                return Convert.ToInt32(value, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
            }
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        public static object Decode(string text, Type type)
        {
            if (text == null)
            {
                return null;
            }
            if (type == typeof(object) || type == typeof(string))
            {
                return text;
            }
            if (type == typeof(DateTime))
            {
                return DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            }
            if (type == typeof(byte[]))
            {
                return Convert.FromBase64String(text);
            }
            if (type == typeof(Guid))
            {
                return Guid.Parse(text);
            }
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }
    }
}
