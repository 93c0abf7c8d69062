using System.Data;

using Nornenia.API;

namespace workplace.searchboxmodule
{
    /// <summary>
    /// The lookup-table overloads that Services calls; they pass on to the two full
    /// GetLookupTableRows readers.
    /// </summary>
    public partial class DataAccess
    {
        /// <summary>All rows of a lookup table.</summary>
        public DataTable GetLookupTableRows(NorneniaUser currentUser, int repositoryID)
        {
            return GetLookupTableRows(currentUser, repositoryID, null, (int?)null);
        }

        /// <summary>The rows of a lookup table that match a search value.</summary>
        public DataTable GetLookupTableRows(NorneniaUser currentUser, int repositoryID, string findValue)
        {
            return GetLookupTableRows(currentUser, repositoryID, findValue, (int?)null);
        }

        /// <summary>
        /// Rows of a lookup table, limited to a parent value when one is given: without a parent
        /// value the plain reader is used; with one, the parent value (or the tree value, a parent
        /// SEQ_ID) selects the child rows. Rows come back in the readers' order.
        /// </summary>
        public DataTable GetLookupTableRows(NorneniaUser currentUser, int repositoryId, string treeValue, string searchValue, string parentValue, bool orderARCs, int? maxCount)
        {
            if (string.IsNullOrEmpty(parentValue) && string.IsNullOrEmpty(treeValue))
            {
                return GetLookupTableRows(currentUser, repositoryId, searchValue, maxCount);
            }
            return GetLookupTableRows(currentUser, repositoryId, treeValue, searchValue, parentValue, 0, false, maxCount);
        }
    }
}
