namespace Nornenia.API
{
    // UnifyWcf lists the share links of a folder with it (page 1, default order).
    public partial class SearchOptions
    {
        /// <summary>A simple search for the given page in the default order.</summary>
        public static SearchOptions CreateSimpleSearchOptions(int page)
        {
            return CreateSimpleSearchOptions(page, null, null);
        }
    }
}
