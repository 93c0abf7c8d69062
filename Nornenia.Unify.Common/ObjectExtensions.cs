using System;
using System.Collections;
using System.Globalization;
using System.Text;

namespace Nornenia.Unify.Common
{
    /// <summary>
    /// Text forms for logging and messages that never throw: null gives "null", strings are given
    /// as they are, dictionaries and lists are written element by element ("[a, b]", "{k: v}").
    /// </summary>
    public static partial class ObjectExtensions
    {
        public const string NullText = "null";

        public static string ToStringEx(this object obj)
        {
            try
            {
                return Append(new StringBuilder(), obj, 0).ToString();
            }
            catch (Exception ex)
            {
                // A failing ToString of an element must not hide the message the caller builds.
                return obj.GetType().FullName + " (" + ex.GetType().Name + ": " + ex.Message + ")";
            }
        }

        private static StringBuilder Append(StringBuilder sb, object obj, int depth)
        {
            if (obj == null) return sb.Append(NullText);
            if (obj is string s) return sb.Append(s);
            if (obj is IFormattable f && !(obj is Enum)) return sb.Append(f.ToString(null, CultureInfo.InvariantCulture));
            if (depth < 5)
            {
                if (obj is IDictionary dict)
                {
                    sb.Append('{');
                    bool first = true;
                    foreach (DictionaryEntry e in dict)
                    {
                        if (!first) sb.Append(", ");
                        first = false;
                        Append(sb, e.Key, depth + 1).Append(": ");
                        Append(sb, e.Value, depth + 1);
                    }
                    return sb.Append('}');
                }
                if (obj is IEnumerable list)
                {
                    sb.Append('[');
                    bool first = true;
                    foreach (object o in list)
                    {
                        if (!first) sb.Append(", ");
                        first = false;
                        Append(sb, o, depth + 1);
                    }
                    return sb.Append(']');
                }
            }
            return sb.Append(obj.ToString());
        }
    }
}
