using HierarchyCommon;

namespace HierarchyModule
{
    public partial class HierarchyModule
    {
        private sealed partial class RepositoryArchiveFilter
        {
            /// <summary>
            /// The repository whose archive unit the filter matches (shared by every filter instance,
            /// see MatchesArchiveUnit).
            /// </summary>
            internal static Repository Repository { get; set; }
        }
    }
}
