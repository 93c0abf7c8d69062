namespace HierarchyModule
{
    /// <summary>
    /// General text constants used when SQL statements are built piece by piece.
    /// </summary>
    internal static partial class InPointGeneralDef
    {
        /// <summary>Separator between column names and values in a column list.</summary>
        internal const string c_Comma = ",";
    }
}
