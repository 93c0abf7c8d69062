using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Nornenia.API
{
    /// <summary>
    /// Page number, page size and sort columns for a search; it is serialized as a data contract.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute()]
    public partial class SearchOptions
    {

        [System.Runtime.Serialization.DataMemberAttribute()]
        public int Page;

        /// <summary>
        /// PageSize defaults to 0; its meaning is left to the caller.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int PageSize;

        [System.Runtime.Serialization.DataMemberAttribute()]
        public List<SortOptions> SortedColumns;

        /// <summary>
        /// Page numbers start at 1; SortedColumns starts empty and non-null.
        /// </summary>
        public SearchOptions()
        {
            Page = 1;
            SortedColumns = new List<SortOptions>();
        }

        /// <summary>
        /// Simplifies the creation of the most common Search-Options management - sorting by only one column or no sorting at all. 
        /// </summary>
        /// <param name="orderBy">Name of the column to order by. If null or empty there will be no ordering at all.</param>
        /// <param name="sortDirection">Direction of ordering. If null, ascending ordering is used.</param>
        public static SearchOptions CreateSimpleSearchOptions(int page, string orderBy, string sortDirection)
        {
            if (String.IsNullOrEmpty(orderBy))
            {
                return new SearchOptions() { Page = page };
            }
            else
            {
                // Only "desc" in any case sorts descending; any other text falls back to ascending
                // rather than throwing.
                return new SearchOptions()
                {
                    Page = page,
                    SortedColumns = new List<SortOptions>()
                    {
                        new SortOptions()
                        {
                            ColumnName = orderBy,
                            SortDirection = sortDirection != null && sortDirection.ToLower() == "desc" ? ListSortDirection.Descending : ListSortDirection.Ascending
                        }
                    }
                };
            }
        }

        /// <summary>
        /// Only the first sort column is checked.
        /// </summary>
        public bool IsSortDefined
        {
            get
            {
                return this.SortedColumns != null && this.SortedColumns.Count > 0 && !String.IsNullOrEmpty(this.SortedColumns[0].ColumnName);
            }
        }
    }
}
