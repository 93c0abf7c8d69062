/*
 * Lazily streams the LinkItemUri of every link found for each given item, combining the
 * norneniaWcf lookup with ItemLink_GetLinksFromSourceLike.
 */
using System.Collections.Generic;
using Nornenia.Unify.Common;
using ItemURI = Nornenia.API.ItemURI;

namespace Nornenia.Unify.WCF
{
    public partial class UnifyWcf
    {
        /// <summary>
        /// Returns the target items of the links that start at the given items.
        /// </summary>
        private IEnumerable<ItemURI> GetLinkedLinks(IEnumerable<ItemURI> childs)
        {
            // Nothing runs until enumerated; per child, direct links come first, then like-matched
            // ones, and duplicates are not removed.
            foreach (var child in childs)
            {
                var links = norneniaWcf.ItemLink_GetLinksFromSource((string)child, null, null, null);
                // Both lookups run before the first URI for this child is yielded.
                var linkLike = ItemLink_GetLinksFromSourceLike((string)child);
                foreach (var link in links)
                {
                    var uri = new ItemURI((string)link.LinkItemUri);
                    yield return uri;
                }
                

                foreach (var link in linkLike)
                {
                    var uri = new ItemURI((string)link.LinkItemUri);
                    yield return uri;
                }
            }
        }
    }
}
