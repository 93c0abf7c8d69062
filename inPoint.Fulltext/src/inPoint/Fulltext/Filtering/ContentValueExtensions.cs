namespace inPoint.Fulltext.Filtering
{
    /// <summary>Reads a content's values for the content filters (Nornenia.Archive.ContentExtensions).</summary>
    internal static class ContentValueExtensions
    {
        public static T GetValue<T>(this Nornenia.Archive.IContent content, string name)
        {
            return Nornenia.Archive.ContentExtensions.GetValue<T>(content, name);
        }
    }
}
