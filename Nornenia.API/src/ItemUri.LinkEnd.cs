using Nornenia.Unify.Common;

namespace Nornenia.API
{
    // Added with ItemLink.Target becoming an ItemLinkEnd (helper s3wcf): an item URI stands for a link end by its text,
    // as it stood for the former string Target (008 PampamWebServiceCallbacks 'x.Target = itemUri'; 015 LinkUtil
    // 'parent.OriginalItemURI() != shortcut.Target' compares the texts as before).
    public partial class ItemURI
    {
        public static implicit operator ItemLinkEnd(ItemURI itemUri)
        {
            return itemUri == null ? null : new ItemLinkEnd(itemUri.ToString(), null);
        }

        public static bool operator ==(ItemURI a, ItemLinkEnd b)
        {
            return string.Equals((string)a, (string)b);
        }

        public static bool operator !=(ItemURI a, ItemLinkEnd b)
        {
            return !(a == b);
        }
    }
}
