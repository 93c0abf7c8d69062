namespace SearchBoxCommon
{
    /// <summary>
    /// Compared by Searcher (<c>p.FieldType == GridColumn.FieldTypes.DBColumn</c>): the kinds of
    /// grid columns. A grid column of a result format is bound to a database column (its DataField).
    /// </summary>
    public static partial class GridColumn
    {
        public enum FieldTypes
        {
            DBColumn = 0
        }

        /// <summary>The database column a grid column shows.</summary>
        public partial class DBColumnPropertiesInfo
        {
            public string DBColumnName { get; set; }
        }
    }
}
