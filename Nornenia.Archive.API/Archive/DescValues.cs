using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Nornenia.Archive
{
    /// <summary>
    /// Reads typed values out of a dictionary of index fields.
    /// </summary>
    public static partial class DescValues
    {
        /// <summary>
        /// Looks the field up by exact name first and then ignoring case. A missing field, a null value or
        /// DBNull gives <paramref name="defValue"/>; other values are converted to T (invariant culture,
        /// Nullable&lt;T&gt; and enums included).
        /// </summary>
        public static T Get<T>(IDictionary<string, IDescValue> values, string name, T defValue)
        {
            if (values == null || name == null)
            {
                return defValue;
            }
            IDescValue desc;
            if (!values.TryGetValue(name, out desc))
            {
                desc = values.Where(kv => string.Equals(kv.Key, name, StringComparison.OrdinalIgnoreCase))
                    .Select(kv => kv.Value).FirstOrDefault();
            }
            object raw = desc == null ? null : desc.Value;
            if (raw == null || raw is DBNull)
            {
                return defValue;
            }
            return ConvertTo<T>(raw);
        }

        public static T ConvertTo<T>(object raw)
        {
            if (raw is T)
            {
                return (T)raw;
            }
            Type target = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            if (target.IsEnum)
            {
                return (T)(raw is string ? Enum.Parse(target, (string)raw, true) : Enum.ToObject(target, raw));
            }
            return (T)Convert.ChangeType(raw, target, CultureInfo.InvariantCulture);
        }
    }
}
