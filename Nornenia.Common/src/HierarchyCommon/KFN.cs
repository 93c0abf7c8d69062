namespace HierarchyCommon
{
    /// <summary>
    /// Key field names: parameter names of the hierarchy-level statements and procedures
    /// (DM_HIR_CreateLevel, DM_HIR_DeleteLevel, DM_HIR_DeleteClassHierarchy and the level updates).
    /// </summary>
    public static partial class KFN
    {
        /// <summary>Id of the (classification) hierarchy.</summary>
        public const string CIX_ID = "cix_id";

        /// <summary>Id of the repository field a level's foreign key is on.</summary>
        public const string CIX_ORD_DF_ID = "cix_ord_df_id";
    }
}
