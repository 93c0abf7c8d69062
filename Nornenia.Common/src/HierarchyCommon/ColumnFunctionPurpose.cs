namespace HierarchyCommon
{
    /// <summary>
    /// Added for the callers in part 026 (searchboxmodule): the role a column plays in a lookup
    /// table. Filter columns are searched when the user types a filter text into a lookup.
    /// </summary>
    public enum ColumnFunctionPurpose
    {
        None = 0,
        Filter = 1
    }
}
