namespace workplace.searchboxmodule.NorneniaFTSearchService
{
    // Used by SearchManager.FindPropertyValue* (Nornenia.Unify.WCF).
    public partial class FTProperty
    {
        /// <summary>Name of the hit property that carries the highlighted text of a fulltext hit.</summary>
        public const string CONST_HIGHLIGHT = "highlight";
    }
}
