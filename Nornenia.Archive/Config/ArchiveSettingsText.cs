/*
 * Turns the simple public properties of an object into newline-separated name=value lines and
 * reads them back, using reflection. Write and Read choose properties through the same filter.
 * Values are formatted and parsed with the invariant culture, DateTime in round-trip form.
 * Backslashes, line feeds and carriage returns are escaped so that every value stays on one line,
 * and on reading, lines naming no property are ignored.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;

namespace Nornenia.Archive
{
    /// <summary>
    /// Writes the simple public read/write properties of a settings object as <c>name=value</c> lines and
    /// reads them back (the settings column of the process and repository tables). Unknown names are
    /// skipped, so settings written by another version still load.
    /// </summary>
    public static partial class ArchiveSettingsText
    {
        private static bool IsSimple(Type type)
        {
            // Unwraps Nullable first, so int? counts as simple just like int.
            Type t = Nullable.GetUnderlyingType(type) ?? type;
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal) || t == typeof(DateTime);
        }

        private static IEnumerable<PropertyInfo> SettingProperties(Type type)
        {
            foreach (PropertyInfo p in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0 && IsSimple(p.PropertyType))
                    yield return p;
            }
        }

        public static string Write(object settings, params string[] skip)
        {
            var sb = new StringBuilder();
            // A null skip array counts as empty, and names match case-insensitively.
            var skipped = new HashSet<string>(skip ?? new string[0], StringComparer.OrdinalIgnoreCase);
            foreach (PropertyInfo p in SettingProperties(settings.GetType()))
            {
                if (skipped.Contains(p.Name))
                    continue;
                object value = p.GetValue(settings, null);
                // Null values are left out, so on reading the target keeps whatever value it
                // already holds.
                if (value == null)
                    continue;
                // DateTime uses the "o" round-trip format, which keeps its Kind. Other values go
                // through invariant Convert.ToString: 1.5 becomes "1.5", and combined flag enums
                // become comma-separated member names that Enum.Parse accepts.
                string text = value is DateTime dt
                    ? dt.ToString("o", CultureInfo.InvariantCulture)
                    : Convert.ToString(value, CultureInfo.InvariantCulture);
                sb.Append(p.Name).Append('=').Append(Escape(text)).Append('\n');
            }
            return sb.ToString();
        }

        public static void Read(object settings, string text)
        {
            // A null or empty text leaves the object untouched.
            if (string.IsNullOrEmpty(text))
                return;
            var props = new Dictionary<string, PropertyInfo>(StringComparer.OrdinalIgnoreCase);
            foreach (PropertyInfo p in SettingProperties(settings.GetType()))
                props[p.Name] = p;
            foreach (string line in text.Split('\n'))
            {
                // Splits at the first '=' only, so a value may itself contain '='. Lines without
                // '=', or starting with one, are skipped; this includes the empty piece after the
                // final line feed.
                int eq = line.IndexOf('=');
                if (eq <= 0)
                    continue;
                if (!props.TryGetValue(line.Substring(0, eq), out PropertyInfo p))
                    continue;
                // A value that cannot be parsed for the property's type throws here, and
                // properties set by earlier lines keep their new values.
                p.SetValue(settings, Parse(Unescape(line.Substring(eq + 1)), p.PropertyType), null);
            }
        }

        internal static object Parse(string text, Type type)
        {
            Type t = Nullable.GetUnderlyingType(type) ?? type;
            if (t == typeof(string))
                return text;
            // Names match case-insensitively, and Enum.Parse also accepts comma-separated flag
            // names or numeric text.
            if (t.IsEnum)
                return Enum.Parse(t, text, true);
            if (t == typeof(DateTime))
                return DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            // Nullable targets receive the underlying type. An empty text for a numeric or bool
            // property throws from ChangeType.
            return Convert.ChangeType(text, t, CultureInfo.InvariantCulture);
        }

        private static string Escape(string s)
        {
            // Backslashes are doubled before line breaks are encoded, so a real backslash followed
            // by n stays distinct from an encoded line feed after Unescape.
            return s.Replace("\\", "\\\\").Replace("\n", "\\n").Replace("\r", "\\r");
        }

        private static string Unescape(string s)
        {
            var sb = new StringBuilder(s.Length);
            for (int i = 0; i < s.Length; i++)
            {
                // A backslash followed by n or r becomes that line break, and any other escaped
                // character, a second backslash included, is kept as itself. A lone trailing
                // backslash is copied unchanged.
                if (s[i] == '\\' && i + 1 < s.Length)
                {
                    char c = s[++i];
                    sb.Append(c == 'n' ? '\n' : c == 'r' ? '\r' : c);
                }
                else
                {
                    sb.Append(s[i]);
                }
            }
            return sb.ToString();
        }
    }
}
