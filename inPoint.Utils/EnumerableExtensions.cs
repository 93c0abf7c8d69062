using System.Collections.Generic;
using System.Linq;

namespace inPoint.Utils
{
    /// <summary>Sequence helpers.</summary>
    public static partial class EnumerableExtensions
    {
        /// <summary>The items that are not null, joined with <paramref name="separator"/> (empty for a null sequence).</summary>
        public static string JoinNotNull<T>(this IEnumerable<T> items, string separator)
        {
            if (items == null)
            {
                return string.Empty;
            }
            return string.Join(separator, items.Where(item => item != null));
        }

        /// <summary>A sequence that holds just <paramref name="item"/>.</summary>
        public static IEnumerable<T> Yield<T>(this T item)
        {
            yield return item;
        }
    }
}
