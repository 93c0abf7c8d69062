namespace Nornenia.API
{
    // NorneniaWCF lists the folder items of a level with a simple search.
    public partial class SearchOptions
    {
        /// <summary>Kind of a search: SIMPLE = first page, default page size, no sorting.</summary>
        public enum SearchType
        {
            SIMPLE = 0
        }

        /// <summary>The options of a search of the given kind.</summary>
        public static SearchOptions CreateSimpleSearchOptions(SearchType searchType)
        {
            return new SearchOptions();
        }
    }
}
