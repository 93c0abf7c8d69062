using System;
using System.Collections.Generic;
using Nornenia.Unify.Common;

namespace Nornenia.Unify.WCF
{
    // Members of UnifyWcf that only helper s3wcf's files use.
    public partial class UnifyWcf
    {
        /// <summary>
        /// The status source that ElementListGetPage (UnifyWCF.2.asmx.cs) hands to its rows as a parameterless
        /// Lazy. In the shipped build this was a closure over the listed folder (the statuses of the items below
        /// it, as GetItemStatusesByUrl reads them); the first-commit call passes no folder, connection or user, so
        /// which items' statuses are meant cannot be known here. It fails clearly instead of giving empty statuses.
        /// </summary>
        private Dictionary<string, ItemStatuses> GetItemStatuses()
        {
            throw new NotSupportedException(
                "ElementListGetPage: the folder whose item statuses are wanted is not passed to GetItemStatuses " +
                "(the shipped closure over the listed folder is not in the code); use GetItemStatusesByUrl with the folder.");
        }
    }
}
