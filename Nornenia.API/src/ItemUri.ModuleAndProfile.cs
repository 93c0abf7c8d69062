namespace Nornenia.API
{
    public partial class ItemURI
    {
        /// <summary>Id of the hierarchy module the URI addresses (matches SiteItem.SiteRootUri.ModuleId).</summary>
        public int ModuleId
        {
            get { return HierarchyID; }
        }

        /// <summary>True when the URI addresses a document profile (the metadata record of a document), i.e. it
        /// carries an element id; folder URIs are no profiles.</summary>
        public bool IsProfile
        {
            get { return HasEid; }
        }
    }
}
