namespace workplace.searchenginemodule
{
    public partial class Searcher
    {
        /// <summary>Alias prefix of a level's deleted-rows table in the level column list, the same as WpcommonStrings.DeleteTableAlias.</summary>
        private const string DeleteTableAlias = WpcommonStrings.DeleteTableAlias;
    }
}
