using System.Collections.Generic;

namespace Nornenia.Unify.WCF
{
    // Static forms that UnifyWcf's log lines call as Extensions.ToStringEx(x) / Extensions.ToStringJoin(items, sep).
    // Not extension methods, so x.ToStringEx() keeps binding to
    // Nornenia.Unify.Common.ObjectExtensions.
    public static partial class Extensions
    {
        /// <summary>The value for a log line ("null" for null).</summary>
        public static string ToStringEx(object value)
        {
            return Nornenia.Unify.Common.ObjectExtensions.ToStringEx(value);
        }

        /// <summary>The items' texts joined with the separator (Nornenia.Unify.Common.Extensions.ToStringJoin).</summary>
        public static string ToStringJoin<T>(IEnumerable<T> items, string separator)
        {
            return Nornenia.Unify.Common.Extensions.ToStringJoin(items, separator);
        }
    }
}
