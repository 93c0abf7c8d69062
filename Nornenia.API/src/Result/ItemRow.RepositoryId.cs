namespace Nornenia.API.Result
{
    // Added for the callers in part 014 (UnifyWcf.29.cs GlobalSite_Get; helper unify4).
    public partial class ItemRow
    {
        /// <summary>Repository (hierarchy) of the item, read from its URI; 0 without a URI. Matches SiteItem.RepositoryId.</summary>
        public int RepositoryId
        {
            get { return string.IsNullOrEmpty(TextUri) ? 0 : new ItemURI(TextUri).HierarchyID; }
        }
    }
}
