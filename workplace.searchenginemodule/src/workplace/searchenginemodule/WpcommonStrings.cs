namespace workplace.searchenginemodule
{
    /// <summary>
    /// Table-alias prefixes of the generated search SQL (the Searcher's level column list): a level table is aliased prefix + level id, its deleted-rows table
    /// DeleteTableAlias + level id, so both can appear in one statement.
    /// </summary>
    public static partial class WpcommonStrings
    {
        public const string norneniaTablePrefix = "NL";
        public const string DeleteTableAlias = "NLD";
    }
}
