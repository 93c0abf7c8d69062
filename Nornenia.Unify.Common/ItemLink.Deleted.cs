namespace Nornenia.Unify.Common
{
    // UnifyWcf matches tree items by link.ID and skips deleted links.
    public partial class ItemLink
    {
        /// <summary>The link's id under its other spelling.</summary>
        public int ID
        {
            get { return Id; }
            set { Id = value; }
        }

        /// <summary>
        /// Marks a link as deleted. Links read from the link table are live (a deleted link is removed from the table),
        /// so this is false unless a caller marks the link.
        /// </summary>
        public bool Deleted { get; set; }
    }
}
