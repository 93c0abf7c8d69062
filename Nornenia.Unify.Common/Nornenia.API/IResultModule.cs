namespace Nornenia.API
{
    /// <summary>
    /// The result module as handed out by IPAM4Modules (no member is called through this interface).
    /// </summary>
    public partial interface IResultModule
    {
    }
}
