namespace Nornenia.API
{
    /// <summary>Key field names: parameter names of the directory (hierarchy level) procedures.</summary>
    public static partial class KFN
    {
        public static partial class Directories
        {
            /// <summary>DM_HIR_DeleteLevel: 1 deletes the level even when it has child levels.</summary>
            public const string EvenIfItHasChildLevels = "even_if_child_levels";
        }
    }
}
