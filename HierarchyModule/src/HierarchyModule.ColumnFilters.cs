using System;
using HierarchyCommon;

namespace HierarchyModule
{
    public partial class HierarchyModule
    {
        /// <summary>Matches the column of a table structure by name (case-insensitive, as the databases compare names).</summary>
        private sealed partial class ColumnNameFilter
        {
            internal string ColumnName { get; set; }

            internal bool MatchesColumn(ColumnStructure column)
            {
                return column != null && string.Equals(column.Name, ColumnName, StringComparison.OrdinalIgnoreCase);
            }
        }

        /// <summary>
        /// Matches the column of a table structure that carries a foreign key caption (the caption is the
        /// column name of the key in the link table).
        /// </summary>
        private sealed partial class ColumnCaptionFilter
        {
            internal string Caption { get; set; }

            internal bool MatchesCaption(ColumnStructure column)
            {
                return column != null && string.Equals(column.Name, Caption, StringComparison.OrdinalIgnoreCase);
            }
        }
    }
}
