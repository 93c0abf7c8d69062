namespace RepositoryConstants
{
    /// <summary>Names of the repository catalogue's stored procedures (called with the NORNENIA schema before them).</summary>
    public static partial class RepConstants
    {
        /// <summary>Creates a lookup repository item; returns the new id in @p_RepositoryID.</summary>
        public const string SpName_CreateLookupRepositoryItem = "sp_CreateLookupRepositoryItem";
    }
}
