using System;
using System.Collections.Generic;
using Nornenia.Unify.Common;

namespace Nornenia.API
{
    // UnifyWcf.DocListGetPageWithLinks finds the site of an item with it.
    public partial class ItemUriUtil
    {
        /// <summary>
        /// True when the item lies at or below the base path a site names in its properties (SiteItem.BasePathProperty):
        /// same hierarchy, and the base path's levels are the item's first levels. No base path, or one that does not
        /// parse, matches nothing.
        /// </summary>
        public bool ContainsBasepath(IDictionary<string, string> siteProperties)
        {
            string basePath;
            if (siteProperties == null || !siteProperties.TryGetValue(SiteItem.BasePathProperty, out basePath) || string.IsNullOrEmpty(basePath))
            {
                return false;
            }
            try
            {
                ItemURI baseUri = new ItemURI(basePath);
                ItemURI item = OriginalItemURI();
                if (baseUri.HierarchyID != item.HierarchyID)
                {
                    return false;
                }
                return baseUri.RealHierarchyLevelCount == 0 || baseUri.IsPathEqual(item) || baseUri.IsChild(item);
            }
            catch (ArgumentException)
            {
                return false;
            }
        }
    }
}
