namespace HierarchyModule
{
    public partial class HierarchyModule
    {
        /// <summary>
        /// The document levels of the hierarchy (used by Searcher.GetItemsForIndexer), as the
        /// hierarchy manager collects them.
        /// </summary>
        public HierarchyLevelList GetAllDocHierarchyLevels(int hierarchyID)
        {
            return hierarchyManager.GetAllDocHierarchyLevels(hierarchyID);
        }
    }
}
