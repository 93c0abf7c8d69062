namespace SearchBoxCommon
{
    public partial class GridColumn3
    {
        /// <summary>Every grid column of a result format is bound to a database column.</summary>
        public GridColumn.FieldTypes FieldType
        {
            get { return GridColumn.FieldTypes.DBColumn; }
        }

        /// <summary>The database column of the grid column, named by its DataField.</summary>
        public GridColumn.DBColumnPropertiesInfo DBColumnProperties
        {
            get { return new GridColumn.DBColumnPropertiesInfo { DBColumnName = DataField }; }
        }
    }
}
