using System;

namespace workplace.searchboxmodule
{
    /// <summary>
    /// The strongly typed reader of the module's resource file SearchBoxResource (SQL
    /// filter fragments of the repository search and HTML pieces of the result captions, read in
    /// GetBaseSQLFilter and UpdateCaption). The resource file is not in the project, so its texts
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
