namespace HierarchyModule
{
    public partial class HierarchyModule
    {
        /// <summary>
        /// Added for part 027 (Searcher.GetItemsForIndexer): the document levels of the hierarchy, as the
        /// hierarchy manager collects them.
        /// </summary>
        public HierarchyLevelList GetAllDocHierarchyLevels(int hierarchyID)
        {
            return hierarchyManager.GetAllDocHierarchyLevels(hierarchyID);
        }
    }
}
