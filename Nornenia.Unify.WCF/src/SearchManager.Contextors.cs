using System.Collections.Generic;
using System.Linq;
using Nornenia.Unify.Common;

namespace Nornenia.Unify.WCF
{
    public partial class SearchManager
    {
        /// <summary>The contextor (facet) fields of the cached category resolver.</summary>
        public List<SearchContextorField> GetContextors()
        {
            return CachedCategoryResolver.ListContextorFields();
        }

        public partial class CategoryResolver
        {
            /// <summary>
            /// The contextor (facet) fields: one per category of the loaded field maps, list categories
            /// left out as in the contextor search. Empty before the maps are built.
            /// </summary>
            public List<SearchContextorField> ListContextorFields()
            {
                lock (cacheLock)
                {
                    if (categoryFieldMaps == null)
                        return new List<SearchContextorField>();
                    return categoryFieldMaps
                        .Where(map => !map.IsListCategory)
                        .Select(map => new SearchContextorField { FieldName = map.Category, FieldCommonName = map.Category })
                        .ToList();
                }
            }
        }
    }
}
