namespace HierarchyModule
{
    /// <summary>
    /// Parameter names of the full-text trigger switch (DataAccess.CmdGetSetFtTriggerState) as the
    /// WCF service sets them (the same names DisableFulltextTrigger writes literally).
    /// </summary>
    public static partial class SqlFieldNames
    {
        public const string USER_ID = "@user_id";
        public const string FT_TRIGGER_DISABLE = "@disable_fulltext_trigger";
    }
}
