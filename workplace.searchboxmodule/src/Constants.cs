namespace workplace.searchboxmodule
{
    /// <summary>
    /// Names of the image resources of the search form toolbar, read from the module's resource file (GetHtmlForm).
    /// </summary>
    internal static class Constants
    {
        /// <summary>Base name of the module's resource file, below the module namespace.</summary>
        public const string RESOURCE_NAME = "SearchBoxResource";
        public const string ADD_ICON_NAME = "ADD_ICON";
        public const string MODIFY_ICON_NAME = "MODIFY_ICON";
        public const string DELETE_ICON_NAME = "DELETE_ICON";
        public const string COPY_ICON_NAME = "COPY_ICON";
    }
}
