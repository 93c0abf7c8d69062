namespace workplace.searchboxmodule
{
    /// <summary>
    /// The LIKE wildcard characters on which a master/link lookup filter is split into words (LookupGetMasterLinkRows).
    /// </summary>
    internal static class SQLParameters
    {
        public const string PARAM_LIKE = "%*";
    }
}
