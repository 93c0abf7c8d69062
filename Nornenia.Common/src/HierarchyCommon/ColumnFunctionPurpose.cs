namespace HierarchyCommon
{
    /// <summary>
    /// Used by the search box module: the role a column plays in a lookup
    /// table. Filter columns are searched when the user types a filter text into a lookup.
    /// </summary>
    public enum ColumnFunctionPurpose
    {
        None = 0,
        Filter = 1
    }
}
