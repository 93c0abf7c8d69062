namespace Nornenia.API
{
    /// <summary>
    /// Where and how an item is created: the parent item it goes under
    /// (NorneniaWCF's admin API: <c>new RetrievalProfile(parentItem)</c>).
    /// </summary>
    public partial class RetrievalProfile
    {
        public RetrievalProfile(Nornenia.WCF.ComplexDocDesk parent)
        {
            Parent = parent;
        }

        public Nornenia.WCF.ComplexDocDesk Parent { get; }
    }
}
