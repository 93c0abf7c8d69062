namespace Nornenia.WCF
{
    // Added for part 014 (UnifyWcf.13.cs WebDAV paths of shared items; helper unify3).
    public partial class NorneniaWCF
    {
        /// <summary>
        /// The short item uri that the share (desktop link) with the given id shows, or null when no share has that id.
        /// </summary>
        public string HierarchyGetShare(int shareId)
        {
            return HierarchyModule.HierarchyModule.Instance.FindShareName(shareId);
        }
    }
}
