namespace HierarchyCommon
{
    public partial class RepositoryField
    {
        /// <summary>The field's name: its column name (the key name an item uri carries for a primary key).</summary>
        public string Name
        {
            get { return ColumnName; }
            set { ColumnName = value; }
        }

        /// <summary>Name under which a primary-key field appears among the keys of an item uri: its column name.</summary>
        public string RelpID
        {
            get { return ColumnName; }
        }
    }
}
