namespace Nornenia.API
{
    /// <summary>
    /// ListDocsOnly lists documents without folders.
    /// </summary>
    public enum ResultModeType
    {
        Hierarchical = 0,
        List = 1,
        ListDocsOnly = 2,

        // Display modes that stored search forms carry.
        detailed_long_list = 3,
        icon_long_list = 4
    }
}
