namespace HierarchyCommon
{
    // UnifyWcf filters hierarchies by ID and SiteType.
    public partial class HierarchyInfo
    {
        /// <summary>The hierarchy id (same as hierarchyID).</summary>
        public int ID
        {
            get { return hierarchyID; }
        }

        /// <summary>The site type (same as siteType).</summary>
        public Nornenia.Unify.Common.HierarchySiteType SiteType
        {
            get { return siteType; }
        }
    }
}
