using System;

namespace Nornenia.API
{
    // Used by UnifyWcf.ValidateLinkTarget: reading a link end's short url back
    // as an item URI, and comparing two URIs as documents.
    public static class ItemUriLinkExtensions
    {
        /// <summary>
        /// The item URI of a short url as the link table gives it (ItemLink.TargetShortUrl: the folder's item
        /// uri, for a document followed by its EID path); null for an empty text.
        /// </summary>
        public static ItemURI CommonItemUriFromShortItemUrl(this string shortItemUrl)
        {
            if (string.IsNullOrWhiteSpace(shortItemUrl))
            {
                return null;
            }
            return new ItemURI(shortItemUrl);
        }

        /// <summary>
        /// True when both URIs name the same archive document: both carry an EID and the EIDs are equal
        /// ignoring case, whatever folder, link or version (EidVersion) the URIs carry.
        /// </summary>
        public static bool IsSameDocInvariant(this ItemURI uri, ItemURI other)
        {
            if (uri == null || other == null || !uri.HasEid || !other.HasEid)
            {
                return false;
            }
            return string.Equals(uri.TextEid, other.TextEid, StringComparison.OrdinalIgnoreCase);
        }
    }
}
