using System.Collections.Generic;
using System.Linq;

namespace inPoint.Common.Utils
{
    /// <summary>Texts of values for debug log messages.</summary>
    public static partial class DebugStringExtensions
    {
        /// <summary>
        /// The items in brackets, separated by commas, with their count: <c>[a, b] (2)</c>;
        /// "null" for a null sequence or item.
        /// </summary>
        public static string ToStringDebug<T>(this IEnumerable<T> items)
        {
            if (items == null)
            {
                return "null";
            }
            List<string> texts = items.Select(i => i == null ? "null" : i.ToString()).ToList();
            return "[" + string.Join(", ", texts) + "] (" + texts.Count + ")";
        }
    }
}
