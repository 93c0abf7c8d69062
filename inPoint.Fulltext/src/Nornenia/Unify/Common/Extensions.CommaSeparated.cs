using System.Collections.Generic;
using System.Linq;

namespace Nornenia.Unify.Common
{
    // Called by SearchManager.CategoryResolver for the categories setting.
    public static partial class Extensions
    {
        /// <summary>
        /// The entries of a comma-separated setting, trimmed, without empty ones; null when the
        /// setting is not set (the caller then builds no categories).
        /// </summary>
        public static List<string> ExtractFromCommaSeperated(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
                return null;
            return value.Split(',').Select(v => v.Trim()).Where(v => v.Length > 0).ToList();
        }
    }
}
