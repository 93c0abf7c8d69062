namespace Nornenia.API
{
    public partial class ItemURI
    {
        /// <summary>
        /// The site id of the item this uri points at: the key of the first level of the uri after following
        /// a document or folder link (<see cref="GetLinkedItemUri"/>). 0 for a root uri or a key that is not a number.
        /// </summary>
        public int GetSiteIdOriginal()
        {
            ItemURI original = GetLinkedItemUri();
            if (original.Hierarchy == null || original.Hierarchy.IsRoot)
            {
                return 0;
            }
            return KeyAsInt(original.Hierarchy.Levels[0]);
        }

        /// <summary>
        /// The id of the item this uri points at (the key of its last level) after following a link;
        /// 0 for a root uri or a key that is not a number.
        /// </summary>
        public int GetItemIdOriginal()
        {
            return GetLinkedItemUri().ItemID;
        }

        /// <summary>
        /// The hierarchy of the item this uri points at after following a link.
        /// </summary>
        public int GetHierarchyIdOriginal()
        {
            return GetLinkedItemUri().HierarchyID;
        }

        private static int KeyAsInt(HierarchyLevel level)
        {
            if (level?.PrimaryKeys == null || level.PrimaryKeys.Count == 0)
            {
                return 0;
            }
            int id;
            return int.TryParse(level.PrimaryKeys[0].Value?.ToString(), out id) ? id : 0;
        }
    }
}
