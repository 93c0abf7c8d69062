namespace Nornenia.Archive
{
    /// <summary>Kind of a content within a document.</summary>
    public enum ContentType
    {
        Original = 0,
    }
}
