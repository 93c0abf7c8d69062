using System.Collections.Generic;

namespace inPoint.Core.API.Shared
{
    public static partial class ApiValueExtensions
    {
        /// <summary>
        /// A hash over the items in order (used as ETag); 0 for a null list.
        /// </summary>
        public static int HashCodeIfNotNull<T>(this IEnumerable<T> items)
        {
            if (items == null)
                return 0;
            unchecked
            {
                int hash = 17;
                foreach (T item in items)
                    hash = hash * 31 + (item == null ? 0 : item.GetHashCode());
                return hash;
            }
        }
    }
}
