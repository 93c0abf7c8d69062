namespace HierarchyModule
{
    /// <summary>
    /// Names of the master item fields that the fulltext requests know.
    /// </summary>
    internal static partial class FulltextFields
    {
        /// <summary>
        /// The parent column of a recursive level (the same column CreateMasterItem sets for
        /// recursive levels).
        /// </summary>
        internal const string PARENT = "ParentArchiveItemID";
    }
}
