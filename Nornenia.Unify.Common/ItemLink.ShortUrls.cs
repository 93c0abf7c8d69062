namespace Nornenia.Unify.Common
{
    public partial class ItemLink
    {
        /// <summary>The kind of link (same as <see cref="LinkType"/>).</summary>
        public ItemLinkType Type
        {
            get { return LinkType; }
            set { LinkType = value; }
        }

        /// <summary>Short url of the linked item: its item uri, for a document followed by "/" and the EID's path form.</summary>
        public string SourceShortUrl => Source.ShortUrl;

        /// <summary>Short url of the item that shows the link (item uri, plus "/" and the EID's path form for a document).</summary>
        public string TargetShortUrl => new ItemLinkEnd(TargetItemUri, TargetEid).ShortUrl;

        /// <summary>True when the source of the link is a folder item (no document EID): the side the element lists show.</summary>
        public bool IsSourceDI => string.IsNullOrEmpty(SourceEid);
    }
}
