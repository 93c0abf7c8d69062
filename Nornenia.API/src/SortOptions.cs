/*
 * Describes the sorting of one column as a data contract: a column name and a ListSortDirection,
 * with a conversion from direction text and an SQL keyword for the chosen direction.
 */
using System;
using System.ComponentModel;

namespace Nornenia.API
{
    [System.Runtime.Serialization.DataContractAttribute()]
    public class SortOptions
    {

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ColumnName;

        [System.Runtime.Serialization.DataMemberAttribute()]
        public ListSortDirection SortDirection;

        public SortOptions()
        {
        }

        public SortOptions(string columnName, ListSortDirection sortDirection)
        {
            ColumnName = columnName;
            SortDirection = sortDirection;
        }

        /// <summary>
        /// Null, empty or "ASC" in any letter case gives Ascending, and "DESC" in any case gives
        /// Descending; any other text, such as "up", throws ArgumentException.
        /// </summary>
        public static ListSortDirection ConvertToListSortDirection(string sortDirection)
        {
            if (String.IsNullOrEmpty(sortDirection) || sortDirection.ToUpper() == "ASC")
            {
                return ListSortDirection.Ascending;
            }
            else if (sortDirection.ToUpper() == "DESC")
            {
                return ListSortDirection.Descending;
            }
            else
            {
                throw new ArgumentException("Invalid sort type: " + sortDirection);
            }
        }

        /// <summary>
        /// The leading space lets the result go straight after a column name, as in "Name" + "
        /// DESC". Every value other than Descending yields " ASC".
        /// </summary>
        public string SQLSortDirection
        {
            get
            {
                if (SortDirection == ListSortDirection.Descending) { return " DESC"; }
                return " ASC";
            }
        }
    }
}
