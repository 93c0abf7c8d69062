using System;

namespace Nornenia.Unify.WCF
{
    // Column tests by plain column name (UnifyWcf's search and document list operations pass the column names of result rows).
    public partial class SchemaMap
    {
        /// <summary>True when the map has the column (case-insensitive, as the other lookups).</summary>
        public bool ContainsColumn(string columnName)
        {
            return !string.IsNullOrEmpty(columnName) && IndexOf(columnName) >= 0;
        }
    }

    public partial class SchemaMapValue
    {
        /// <summary>True when this names the given column (case-insensitive).</summary>
        public bool EqualsColumn(string columnName)
        {
            return string.Equals(ColumnName, columnName, StringComparison.OrdinalIgnoreCase);
        }
    }
}
