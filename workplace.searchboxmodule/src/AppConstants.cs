namespace workplace.searchboxmodule
{
    /// <summary>
    /// Constants of the lookup-table code (LookupGetRows, LookupUpdateRow, LookupDeleteRows).
    /// </summary>
    internal static class AppConstants
    {
        /// <summary>Key column that every lookup table carries; rows are ordered by it when no sort is given.</summary>
        public const string KeyColumnName = "KEY";
        /// <summary>Characters that separate the words of a lookup filter (wildcards typed by the user).</summary>
        public const string WildcardMask = "*%";
    }
}
