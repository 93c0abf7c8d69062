namespace HierarchyModule
{
    /// <summary>
    /// Column and parameter names of the repository tables that DataAccess reads and updates.
    /// </summary>
    internal static class Q
    {
        /// <summary>Columns of the repository definition table (Sys_dc_Doc), as the archive update sets them.</summary>
        internal static class tblRepositories
        {
            internal const string Cix_ArchiveId = "ms_archiveID";
            internal const string RepositoryId = "Sys_dc_DocID";
        }

        /// <summary>Columns of the repository field definition (REPFIELDDEF) joined with the hierarchy levels (HIERLEV).</summary>
        internal static class RepositoryField
        {
            internal const string ORD_REP_ID = "ORD_REP_ID";
            internal const string ORD_ID = "ORD_ID";
            internal const string REP_FIELD_NAME = "REP_FIELD_NAME";
            internal const string ACL_ID = "ACL_ID";
            internal const string CIX_LEVEL_ID = "CIX_LEVEL_ID";
            internal const string FT_TOKENIZE = "FT_TOKENIZE";
            internal const string FT_EXCLUDE = "FT_EXCLUDE";
        }

        /// <summary>One repository field with the component of its module; {0} is the schema.</summary>
        internal static class tblDocRepositoryFields
        {
            internal const string Query =
                "SELECT rd.ORD_REP_ID, rd.ORD_ID, rd.REP_FIELD_NAME, rd.ACL_ID, rd.FT_TOKENIZE, rd.FT_EXCLUDE, m.COMPONENTID " +
                "FROM {0}.REPFIELDDEF rd LEFT JOIN {0}.MODULES m ON m.MODULEID = rd.MODULEID";
            internal const string Cix_RepositoryFieldID = "ORD_ID";
        }

        internal static class tblModules
        {
            internal const string Cix_ComponentId = "COMPONENTID";
        }
    }

    /// <summary>
    /// Parameter names of the commands built by DataAccess (the fulltext trigger switch of
    /// <see cref="DataAccess.CmdGetSetFtTriggerState"/> and the clean-up after delete).
    /// </summary>
    internal static class ARGS
    {
        /// <summary>The trigger-state procedure's pAction parameter, which carries the acting user.</summary>
        internal const string PARAM_IN_USERID = "pAction";
        /// <summary>The trigger-state procedure's switch.</summary>
        internal const string PARAM_IN_DISABLE_TRIGGER = "pEnabled";
        internal const string PARAM_IN_ITEM_SHORT_URL = "@ITEM_SHORT_URL";
        internal const string PARAM_IN_DES_ITEM_SHORT_URL = "@DES_ITEM_SHORT_URL";
        internal const string PARAM_IN_WFM_URI = "@WFM_URI";
    }
}
