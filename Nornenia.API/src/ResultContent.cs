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
        // Members below appended for the callers in 025 (result box: XML result, flat result, no extra content); the numbers are this project's own.
        Result = 5,
        Flat = 6,
        none = 7,
        // Appended for the callers in part 027 (search engine); the numbers are this project's own.
        All = Full,
        Properties = ItemOnly,
        Kids = KidsOnly,
        Documents = DocumentsOnly
    }
}
