namespace Nornenia.API.Result
{
    // Used by UnifyWcf.GlobalSite_Get.
    public partial class ItemRow
    {
        /// <summary>Repository (hierarchy) of the item, read from its URI; 0 without a URI. Matches SiteItem.RepositoryId.</summary>
        public int RepositoryId
        {
            get { return string.IsNullOrEmpty(TextUri) ? 0 : new ItemURI(TextUri).HierarchyID; }
        }
    }
}
