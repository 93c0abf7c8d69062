namespace Nornenia.Archive
{
    /// <summary>
    /// The client-side data of a content to add or change: its file.
    /// </summary>
    public partial class ContentSimple
    {
        public INorneniaFileInfo ContentFile { get; set; }
    }
}
