namespace workplace.searchboxmodule
{
    /// <summary>
    /// Reserved names of the master/link lookup query (LookupGetMasterLinkRows): row-link column used for ordering, row-number column, and the base name of the filter / link-value parameters. Repository fields with these names are left out of the select list.
    /// </summary>
    internal static class Params
    {
        public const string ROW_LINK_START = "ROW_LINK";
        public const string ROW_NUM_START = "ROW_NUM";
        public const string ROW_NUM_SEPARATOR = "ROW_VALUE";
    }
}
