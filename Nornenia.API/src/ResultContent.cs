namespace Nornenia.API
{
    /// <summary>
    /// NotSet is 4, not 0, so a default(ResultContent) means Full.
    /// </summary>
    public enum ResultContent
    {
        Full = 0,
        ItemOnly = 1,
        KidsOnly = 2,
        DocumentsOnly = 3,
        NotSet = 4,
        // Members below: the result box's XML result, flat result and no extra content; the numbers are this project's own.
        Result = 5,
        Flat = 6,
        none = 7,
        // Used by the search engine; the numbers are this project's own.
        All = Full,
        Properties = ItemOnly,
        Kids = KidsOnly,
        Documents = DocumentsOnly
    }
}
