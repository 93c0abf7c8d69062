namespace workplace.searchboxmodule
{
    /// <summary>
    /// Error texts of the lookup-table code (LookupGetRows, LookupUpdateRow, LookupDeleteRows); format items as the callers pass them.
    /// </summary>
    internal static class Res
    {
        /// <summary>{0}: repository id.</summary>
        public const string BoxView_LookupGetRows_InvalidRepositoryObjectTypeInARepository = "Repository {0} is not a lookup table.";
        /// <summary>{0}: repository id.</summary>
        public const string BoxView_LookupGetRows_InvalidRepositoryAKeyField = "Lookup table {0} has no key column.";
        /// <summary>{0}: repository id, {1}: column name.</summary>
        public const string BoxView_LookupGetCollections_RepositoryFieldNotFound = "Repository {0} has no field {1}.";
    }
}
