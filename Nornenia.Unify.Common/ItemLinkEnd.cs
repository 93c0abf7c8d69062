using Nornenia.Archive;

namespace Nornenia.Unify.Common
{
    /// <summary>
    /// One end of an <see cref="ItemLink"/>: the folder item uri and, for a document, its EID. Its text is the short url:
    /// the item uri, for a document followed by "/" and the EID's path form.
    /// </summary>
    public sealed partial class ItemLinkEnd
    {
        public ItemLinkEnd(string itemUri, string eid)
        {
            ItemUri = itemUri;
            Eid = eid;
        }

        public string ItemUri { get; }

        public string Eid { get; }

        /// <summary>The folder item uri (without the EID).</summary>
        public string ShortItemUrl => ItemUri;

        public string ShortUrl
        {
            get
            {
                if (string.IsNullOrEmpty(Eid) || string.IsNullOrEmpty(ItemUri))
                    return ItemUri;
                return ItemUri.TrimEnd('/') + "/" + new EID(Eid).PathFormat();
            }
        }

        public static implicit operator string(ItemLinkEnd end)
        {
            return end?.ShortUrl;
        }

        public static implicit operator ItemLinkEnd(string itemUri)
        {
            return itemUri == null ? null : new ItemLinkEnd(itemUri, null);
        }

        public override string ToString()
        {
            return ShortUrl;
        }
    }
}
