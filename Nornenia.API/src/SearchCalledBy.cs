namespace Nornenia.API
{
    /// <summary>
    /// Lower-case member names are used as they stand.
    /// </summary>
    public enum SearchCalledBy
    {
        searchbox,
        result,
        webservice,
        fulltext,
        // Services.GetResult by item path lists an item like a list view; the number is this project's own.
        ListViewContent

    }
}
