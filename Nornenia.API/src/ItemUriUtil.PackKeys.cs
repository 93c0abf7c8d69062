using System;
using System.Collections.Generic;
using System.Linq;

namespace Nornenia.API
{
    // UnifyWcf gives folders below a site's pack keys no linked elements.
    public partial class ItemUriUtil
    {
        /// <summary>True when the item's uri starts with one of the given pack keys (item uris of pack roots).</summary>
        public bool ContainsParentPackKey(IEnumerable<string> packKeys)
        {
            if (packKeys == null)
                return false;
            string uri = ItemUri();
            if (string.IsNullOrEmpty(uri))
                return false;
            return packKeys.Any(key => !string.IsNullOrEmpty(key) && uri.StartsWith(key, StringComparison.OrdinalIgnoreCase));
        }
    }
}
