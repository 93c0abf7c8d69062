using System;
using Nornenia.API;

namespace Nornenia.Unify.Common.FolderTemplates
{
    /// <summary>
    /// Item-URI work of the folder templates: which site an item lies in, and how the URI of a folder that was
    /// just created below a parent reads when the parent was reached through a link (the same rule as
    /// <see cref="LinkUtil.RelocateChilds"/>, which NorneniaWCF.RepositoryCreateItem applies).
    /// </summary>
    public partial class ItemUriRelocator
    {
        /// <summary>
        /// The (hierarchy, site) that <paramref name="itemUri"/> lies in, read from the original (not linked)
        /// item; null when the text is empty or not an item URI.
        /// </summary>
        public virtual Tuple<int, int> GetSite(string itemUri)
        {
            ItemURI uri = itemUri.ToItemURIOrDefault();
            if (uri == null)
                return null;
            return Tuple.Create(uri.GetHierarchyIdOriginal(), uri.GetSiteIdOriginal());
        }

        /// <summary>
        /// <paramref name="childItemUri"/> as seen through <paramref name="parentItemUri"/>: when the parent is a
        /// link, the child is moved below the link; otherwise the child's URI is returned unchanged.
        /// </summary>
        public virtual string Relocate(string parentItemUri, string childItemUri)
        {
            if (string.IsNullOrEmpty(parentItemUri) || string.IsNullOrEmpty(childItemUri))
                return childItemUri;
            ItemURI parent = parentItemUri.ToItemURIOrDefault();
            ItemURI child = childItemUri.ToItemURIOrDefault();
            if (parent == null || child == null || !parent.HasLink)
                return childItemUri;
            return LinkUtil.RelocateChilds(parent, child)?.ShortUrl ?? childItemUri;
        }
    }
}
