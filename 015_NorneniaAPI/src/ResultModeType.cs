namespace Nornenia.API
{
    /// <summary>
    /// ListDocsOnly lists documents without folders.
    /// </summary>
    public enum ResultModeType
    {
        Hierarchical = 0,
        List = 1,
        ListDocsOnly = 2
    }
}
