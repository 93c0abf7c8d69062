namespace Nornenia.WCF
{
    /// <summary>
    /// The parent docdesk item under which NorneniaWCF.CreateItem puts a new item.
    /// </summary>
    public partial class ComplexDocDesk
    {
        public string ItemUri { get; set; }
    }
}
