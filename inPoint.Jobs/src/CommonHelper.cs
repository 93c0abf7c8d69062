using System.Collections.Generic;
using System.Linq;

namespace inPoint.Jobs
{
    /// <summary>Collection helpers of the jobs (VersionCleanUpJob compares the setting ids it saw last time).</summary>
    internal static class CommonHelper
    {
        /// <summary>
        /// True when both sequences hold the same elements; with <paramref name="ignoreOrder"/> the order does not
        /// matter (duplicates still count). Two nulls are equal, null and a sequence are not.
        /// </summary>
        internal static bool ArrayEquals<T>(IEnumerable<T> a, IEnumerable<T> b, bool ignoreOrder)
        {
            if (a == null || b == null)
            {
                return a == null && b == null;
            }
            if (!ignoreOrder)
            {
                return a.SequenceEqual(b);
            }
            List<T> left = a.OrderBy(x => x).ToList();
            List<T> right = b.OrderBy(x => x).ToList();
            return left.SequenceEqual(right);
        }
    }
}
