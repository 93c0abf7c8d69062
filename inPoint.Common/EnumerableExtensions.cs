using System.Collections.Generic;
using System.Linq;

namespace inPoint.Common
{
    /// <summary>Sequence helpers of namespace inPoint.Common.</summary>
    public static partial class EnumerableExtensions
    {
        /// <summary>The elements that are not null (an empty sequence for null).</summary>
        public static IEnumerable<T> WhereNotNull<T>(this IEnumerable<T> source) where T : class
        {
            return source == null ? Enumerable.Empty<T>() : source.Where(item => item != null);
        }
    }
}
