namespace Nornenia.Unify.Common
{
    // Read by UnifyWcf.CountLinkedDocuments.
    public partial class ItemLink
    {
        /// <summary>
        /// The item URI the link carries as its attribute: the short URL of its source end (the
        /// linked document of a link read for its target).
        /// </summary>
        public string AttributeValue => Source?.ShortUrl;
    }
}
