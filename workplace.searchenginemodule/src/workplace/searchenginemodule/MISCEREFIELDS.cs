namespace workplace.searchenginemodule
{
    /// <summary>
    /// Names of miscellaneous repository columns that the Searcher treats specially (its level
    /// column builder compares a column name with the member's name).
    /// </summary>
    public enum MISCEREFIELDS
    {
        /// <summary>Column holding the ACL id of a hierarchy row.</summary>
        PAMHIERARCHYACLID
    }
}
