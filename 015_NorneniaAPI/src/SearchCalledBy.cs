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
        fulltext

    }
}
