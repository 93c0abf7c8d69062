using System.Collections.Generic;

namespace Nornenia.WCF
{
    public static partial class Extensions
    {
        /// <summary>The strings joined with the separator (null items as empty); null gives "".</summary>
        public static string SimpleJoin(this IEnumerable<string> values, string separator)
        {
            return values == null ? string.Empty : string.Join(separator, values);
        }
    }
}
