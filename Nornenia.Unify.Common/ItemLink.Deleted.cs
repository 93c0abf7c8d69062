namespace Nornenia.Unify.Common
{
    // Added for the callers in part 014 (UnifyWcf.38.cs matches tree items by link.ID; UnifyWcf.asmx.cs skips deleted
    // links; helper unify4).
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
