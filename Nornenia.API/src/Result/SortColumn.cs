/*
 * Pairs a column name with a ListSortDirection, Ascending or Descending, as serialized data
 * members set through the only constructor or the setters.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Nornenia.API.Result
{
    [Serializable]
    [DataContract]
    public class SortColumn
    {
        public SortColumn(String columnName, ListSortDirection sortOrder)
        {
            ColumnName = columnName;
            SortOrder = sortOrder;
        }

        [DataMember]
        public String ColumnName { get; set; }

        [DataMember]
        public ListSortDirection SortOrder { get; set; }
    }
}
