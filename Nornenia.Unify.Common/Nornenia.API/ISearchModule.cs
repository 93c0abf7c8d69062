namespace Nornenia.API
{
    /// <summary>
    /// The search module as handed out by IPAM4Modules (no member is called through this interface).
    /// </summary>
    public partial interface ISearchModule
    {
    }
}
