namespace Nornenia.Archive
{
    /// <summary>
    /// An archive item to create (NorneniaWCF.CreateItem).
    /// </summary>
    public partial class Item
    {
        public string Name { get; set; }
    }
}
