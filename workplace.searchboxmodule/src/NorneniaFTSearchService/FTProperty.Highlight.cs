namespace workplace.searchboxmodule.NorneniaFTSearchService
{
    // Added for the callers in part 014 (SearchManager.FindPropertyValue*).
    public partial class FTProperty
    {
        /// <summary>Name of the hit property that carries the highlighted text of a fulltext hit.</summary>
        public const string CONST_HIGHLIGHT = "highlight";
    }
}
