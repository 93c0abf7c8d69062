namespace workplace.searchenginemodule
{
    /// <summary>
    /// Added (no first-commit file holds it): table-alias prefixes of the generated search SQL
    /// (Searcher.10.cs): a level table is aliased prefix + level id, its deleted-rows table
    /// DeleteTableAlias + level id, so both can appear in one statement.
    /// </summary>
    public static partial class WpcommonStrings
    {
        public const string norneniaTablePrefix = "NL";
        public const string DeleteTableAlias = "NLD";
    }
}
