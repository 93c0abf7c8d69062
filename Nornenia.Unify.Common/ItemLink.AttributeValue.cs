namespace Nornenia.Unify.Common
{
    // Added for the callers in part 014 (Nornenia.Unify.WCF.2.cs CountLinkedDocuments, helper unify2).
    public partial class ItemLink
    {
        /// <summary>
        /// The item URI the link carries as its attribute: the short URL of its source end (the
        /// linked document of a link read for its target).
        /// </summary>
        public string AttributeValue => Source?.ShortUrl;
    }
}
