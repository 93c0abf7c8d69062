namespace workplace
{
    /// <summary>
    /// Parameter names of the fulltext trigger switch procedure (p_GetSetFTTriggerState), as the
    /// hierarchy module's recycle-bin moves set them.
    /// </summary>
    public static partial class NORNENIA36Module
    {
        /// <summary>The acting user, passed in the procedure's pAction parameter.</summary>
        public const string PARAM_USERID = "pAction";

        /// <summary>Whether the fulltext triggers are switched on.</summary>
        public const string PARAM_STATUS = "pEnabled";
    }
}
