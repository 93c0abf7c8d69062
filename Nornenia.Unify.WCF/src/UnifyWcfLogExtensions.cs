using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Nornenia.Unify.WCF
{
    /// <summary>
    /// Text forms of values for the log lines of UnifyWcf.
    /// </summary>
    internal static class UnifyWcfLogExtensions
    {
        private const string Separator = ", ";

        /// <summary>The items joined with ", "; "null" for no sequence.</summary>
        internal static string Join<T>(this IEnumerable<T> values)
        {
            return values == null ? "null" : string.Join(Separator, values.Select(v => v == null ? "null" : v.ToString()));
        }

        /// <summary>The texts joined with ", "; "null" for no sequence.</summary>
        internal static string StringJoin(this IEnumerable<string> values)
        {
            return values == null ? "null" : string.Join(Separator, values);
        }

        /// <summary>The value as JSON (Newtonsoft), "null" for null.</summary>
        internal static string ToJsonString(this object value)
        {
            return JsonConvert.SerializeObject(value);
        }

        /// <summary>A value for a log line: sequences (not strings) as "[a, b]", other values by ToString(), null as "null".</summary>
        internal static string ToLogStr(this object value)
        {
            if (value == null)
            {
                return "null";
            }
            if (value is string s)
            {
                return s;
            }
            if (value is IEnumerable sequence)
            {
                return "[" + string.Join(Separator, sequence.Cast<object>().Select(ToLogStr)) + "]";
            }
            return value.ToString();
        }

        /// <summary>The time in UTC; a time of unknown kind counts as the given kind (inPoint.Utils' DateTimeExtensions).</summary>
        internal static DateTime? ToUTC(this DateTime? value, DateTimeKind kindIfUnspecified)
        {
            return inPoint.Utils.Extensions.DateTimeExtensions.ToUTC(value, kindIfUnspecified);
        }
    }
}
