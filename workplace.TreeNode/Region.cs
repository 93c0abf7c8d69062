namespace workplace
{
    /// <summary>
    /// Descids of the fixed regions of a user's navigation tree. URE_CASK is the user's root node
    /// (Manager.usertree), under which the module root nodes hang.
    /// </summary>
    public static partial class Region
    {
        public const string URE_CASK = "URE_CASK";
    }
}
