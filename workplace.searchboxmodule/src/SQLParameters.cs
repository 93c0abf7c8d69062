namespace workplace.searchboxmodule
{
    /// <summary>
    /// Added (missing from the first commit): the LIKE wildcard characters on which a master/link lookup filter is split into words (SearchBoxModule.7.cs).
    /// </summary>
    internal static class SQLParameters
    {
        public const string PARAM_LIKE = "%*";
    }
}
