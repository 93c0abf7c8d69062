namespace HierarchyCommon
{
    // NorneniaWCF.AdminGetAllHierarchies lists real hierarchies only.
    public partial class HierarchyInfo
    {
        /// <summary>
        /// True for a hierarchy that holds its own folders and documents; false for the views that
        /// show items of other hierarchies (shares, views, links).
        /// </summary>
        public bool IsHierarchy
        {
            get
            {
                switch (hierarchyType)
                {
                    case HierarchyType.Share:
                    case HierarchyType.INFOSHAREHIERARCHY:
                    case HierarchyType.View:
                    case HierarchyType.AUView:
                    case HierarchyType.Link:
                        return false;
                    default:
                        return true;
                }
            }
        }
    }
}
