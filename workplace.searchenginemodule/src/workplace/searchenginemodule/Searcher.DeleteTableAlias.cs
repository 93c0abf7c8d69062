namespace workplace.searchenginemodule
{
    public partial class Searcher
    {
        /// <summary>Added: alias prefix of a level's deleted-rows table (Searcher.10.cs), the same as WpcommonStrings.DeleteTableAlias.</summary>
        private const string DeleteTableAlias = WpcommonStrings.DeleteTableAlias;
    }
}
