namespace RepositoryDB
{
    /// <summary>
    /// Parameter names of the lookup commands that DataAccess.initialized prepares (table owner as input;
    /// the table, view and node lists that the lookup functions return as output). The callers name no
    /// namespace for them, so they stand in the module's own namespace.
    /// </summary>
    public static partial class ApiLookupConstants
    {
        public const string PARAM_TABLE_OWNER = "p_table_owner";
        public const string PARAM_TABLE_SYNONYMS = "p_table_synonyms";
        public const string PARAM_VIEW_SYNONYMS = "p_view_synonyms";
        public const string PARAM_NODES = "p_nodes";
    }
}
