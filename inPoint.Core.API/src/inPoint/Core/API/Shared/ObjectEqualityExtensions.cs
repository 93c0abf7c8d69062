/*
 * Compares two values with inPoint.Utils' IsEqual, first dropping ignored keys when both are
 * string-keyed dictionaries; any other pair, or a null or empty ignore list, is compared
 * unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using inPoint.Utils;

namespace inPoint.Core.API.Shared
{
    public static partial class ObjectEqualityExtensions
    {
        /// <summary>
        /// inPoint.Utils' IsEqual, except that dictionary keys named in <paramref name="ignoredKeys"/>
        /// (case-insensitive) are left out of the comparison; null ignores nothing.
        /// </summary>
        public static bool IsEqual(this object value, object other, ICollection<string> ignoredKeys)
        {
            if (ignoredKeys == null || ignoredKeys.Count == 0)
                return EqualityExtensions.IsEqual(value, other);

            if (value is IDictionary<string, object> left && other is IDictionary<string, object> right)
                return EqualityExtensions.IsEqual(Without(left, ignoredKeys), Without(right, ignoredKeys));

            return EqualityExtensions.IsEqual(value, other);
        }

        private static Dictionary<string, object> Without(IDictionary<string, object> values, ICollection<string> ignoredKeys)
        {
            // Filters only top-level keys into a new dictionary and leaves the caller's untouched;
            // e.g. with ignoredKeys {"$links"}, {"Name":"a","$LINKS":x} becomes {"Name":"a"},
            // while a nested dictionary keeps its own $links.
            return values.Where(p => !ignoredKeys.Contains(p.Key, StringComparer.OrdinalIgnoreCase))
                         .ToDictionary(p => p.Key, p => p.Value);
        }
    }
}
