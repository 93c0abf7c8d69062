using System;
using System.Collections.Generic;
using Nornenia.Unify.Common;

namespace Nornenia.Unify.WCF
{
    public partial class UnifyWcf
    {
        /// <summary>
        /// The status source that ElementListGetPage hands to its rows as a parameterless Lazy. The call passes
        /// no folder, connection or user, so which items' statuses are meant (as GetItemStatusesByUrl reads
        /// them for a folder) cannot be known here. It fails clearly instead of giving empty statuses.
        /// </summary>
        private Dictionary<string, ItemStatuses> GetItemStatuses()
        {
            throw new NotSupportedException(
                "ElementListGetPage: the folder whose item statuses are wanted is not passed to GetItemStatuses " +
                "(the shipped closure over the listed folder is not in the code); use GetItemStatusesByUrl with the folder.");
        }
    }
}
