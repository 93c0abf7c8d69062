using System;
using System.Collections.Generic;
using System.Linq;

namespace inPoint.Common
{
    /// <summary>Sequence helpers that PampamWebServiceCallbacks and DocsController call.</summary>
    public static partial class EnumerableExtensions
    {
        /// <summary>True when the sequence is not null and holds at least one element.</summary>
        public static bool IsAny<T>(this IEnumerable<T> source)
        {
            return source != null && source.Any();
        }

        /// <summary>
        /// Runs <paramref name="action"/> on each element, in order (a dictionary gives its key/value pairs).
        /// Lists keep using their own List.ForEach.
        /// </summary>
        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            if (action == null) throw new ArgumentNullException(nameof(action));
            foreach (T item in source)
            {
                action(item);
            }
        }
    }
}
