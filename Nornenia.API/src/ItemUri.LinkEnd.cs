using Nornenia.Unify.Common;

namespace Nornenia.API
{
    // An item URI stands for a link end (ItemLink.Target) by its text, as it stood for a string Target
    // (PampamWebServiceCallbacks 'x.Target = itemUri'; LinkUtil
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
