using System;
using Nornenia.API;
using Nornenia.Archive.API;

namespace Nornenia.WCF
{
    /// <summary>
    /// Address of an item that lives in the archive only: a link end given by its archive EID
    /// (no nornenia-item:// address). The item link walk (ItemLink_GetSourceItemUris) skips such items.
    /// </summary>
    public class NorneniaArchiveItemUri : ItemURI
    {
        public NorneniaArchiveItemUri(string eid, LinkItemType itemType)
        {
            Eid = eid;
            ItemType = itemType;
        }

        /// <summary>The archive EID of the item.</summary>
        public string Eid { get; }

        public LinkItemType ItemType { get; }

        public override string ToString()
        {
            return Eid;
        }
    }

    internal static class ItemLinkUriExtensions
    {
        /// <summary>
        /// The item address of one end of an item link: a nornenia-item:// text is parsed as such,
        /// anything else is an archive EID (<see cref="NorneniaArchiveItemUri"/>). Null for an empty end.
        /// </summary>
        public static ItemURI ToItemUri(this string uriOrEid, LinkItemType itemType)
        {
            if (string.IsNullOrEmpty(uriOrEid))
                return null;
            if (uriOrEid.StartsWith("nornenia-item", StringComparison.InvariantCultureIgnoreCase))
                return new ItemURI(uriOrEid);
            return new NorneniaArchiveItemUri(uriOrEid, itemType);
        }
    }
}
