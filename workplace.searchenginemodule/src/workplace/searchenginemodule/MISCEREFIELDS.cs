namespace workplace.searchenginemodule
{
    /// <summary>
    /// Added (no first-commit file holds it): names of miscellaneous repository columns that the
    /// Searcher treats specially (Searcher.10.cs compares a column name with the member's name).
    /// </summary>
    public enum MISCEREFIELDS
    {
        /// <summary>Column holding the ACL id of a hierarchy row.</summary>
        PAMHIERARCHYACLID
    }
}
