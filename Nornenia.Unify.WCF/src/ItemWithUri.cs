namespace Nornenia.Unify.WCF
{
    /// <summary>
    /// An item together with its parsed URI, so filters over a list of items parse each URI once
    /// (UnifyWcf.DelegateCache.WrapTreeItemWithUri/IsLinkItself).
    /// </summary>
    internal sealed class ItemWithUri<TItem, TUri>
    {
        public ItemWithUri(TItem item, TUri itemURI)
        {
            this.item = item;
            this.itemURI = itemURI;
        }

        public TItem item { get; }

        public TUri itemURI { get; }
    }
}
