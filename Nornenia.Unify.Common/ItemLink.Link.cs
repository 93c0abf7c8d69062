namespace Nornenia.Unify.Common
{
    // NorneniaWCF.GetTreeChain: which links of an owner/children chain are real children.
    public partial class ItemLink
    {
        /// <summary>0 for a real child of the chain; otherwise the link (shortcut) kind that points to it.</summary>
        public int Link { get; set; }
    }
}
