using System.Collections.Generic;

namespace Nornenia.WCF
{
    public static partial class Extensions
    {
        /// <summary>
        /// The value stored under key, or the type's default (null for the per-tenant caches) when
        /// the dictionary has no entry for it. Used for the per-tenant caches (AllFolderTableNames,
        /// AllSiteItems, AllStandardHierarchyIds).
        /// </summary>
        public static TValue Get<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey key)
        {
            if (dictionary == null || key == null)
            {
                return default(TValue);
            }
            TValue value;
            return dictionary.TryGetValue(key, out value) ? value : default(TValue);
        }
    }
}
