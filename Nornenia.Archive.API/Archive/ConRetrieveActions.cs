namespace Nornenia.Archive
{
    /// <summary>Action the client takes when a content is retrieved.</summary>
    public enum ConRetrieveActions
    {
        None = 0,
    }
}
