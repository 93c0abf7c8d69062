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
        NotSet = 4
    }
}
