using System;

namespace workplace.searchboxmodule
{
    /// <summary>
    /// Added: the strongly typed reader of the module's resource file SearchBoxResource (SQL
    /// filter fragments of the repository search and HTML pieces of the result captions, read in
    /// SearchBoxModule.6.cs). The resource file is not part of the first commit, so its texts
    /// cannot be known: every string fails with a clear exception.
    /// </summary>
    internal static class SearchBoxResource
    {
        private static string Missing(string name)
        {
            throw new NotSupportedException("resource string SearchBoxResource." + name + " not available (resource file not in the project)");
        }

        internal static string SearchFilterDBID { get { return Missing("SearchFilterDBID"); } }
        internal static string SearchFilterSchemaType { get { return Missing("SearchFilterSchemaType"); } }
        internal static string SearchFilterRepType { get { return Missing("SearchFilterRepType"); } }
        internal static string SearchFilterAction { get { return Missing("SearchFilterAction"); } }
        internal static string ElementImages { get { return Missing("ElementImages"); } }
        internal static string SlashDvColumn { get { return Missing("SlashDvColumn"); } }
    }
}
