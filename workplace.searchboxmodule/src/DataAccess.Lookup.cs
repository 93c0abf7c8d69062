using System.Data;

using Nornenia.API;

namespace workplace.searchboxmodule
{
    /// <summary>
    /// Added: the lookup-table overloads that Services.cs calls and the first commit does not hold;
    /// they pass on to the two readers of DataAccess.cs.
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
