using System.Collections.Generic;

namespace Nornenia.Unify.Common
{
    /// <summary>String list helpers.</summary>
    public static partial class StringEnumerableExtensions
    {
        /// <summary>The strings joined with the separator (empty for null).</summary>
        public static string Join(this IEnumerable<string> values, string separator)
        {
            return values == null ? string.Empty : string.Join(separator, values);
        }
    }
}
