namespace workplace.searchenginemodule
{
    /// <summary>
    /// Keys of the ExtendedProperties that the Searcher puts on the result tables and columns
    /// (Searcher.GetItem): where the rows come from (hierarchy URI, document
    /// URI, foreign key, archive, repository, permission table) and which key column is numeric.
    /// </summary>
    public static partial class NorneniaProperties
    {
        public const string HIERARCHY_URI = "HIERARCHY_URI";
        public const string HIERARCHY_DOC_URI = "HIERARCHY_DOC_URI";
        public const string HIERARCHY_FK = "HIERARCHY_FK";
        public const string ARCHIVE = "ARCHIVE";
        public const string REPOSITORY = "REPOSITORY";
        public const string REPOSITORY_PERMISSION = "REPOSITORY_PERMISSION";
        public const string NUMERIC = "NUMERIC";
    }
}
