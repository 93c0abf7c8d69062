namespace workplace.searchboxmodule
{
    /// <summary>
    /// Error texts of the master/link lookup (format item {0}: repository id).
    /// </summary>
    internal static class WPSharedStrings
    {
        public const string TYPE_REP_IS_NOT_SUPPORTED = "The type of repository {0} is not supported for this lookup.";
        public const string REP_HAS_NO_LINK_FIELD = "Repository {0} has no link field.";
    }
}
