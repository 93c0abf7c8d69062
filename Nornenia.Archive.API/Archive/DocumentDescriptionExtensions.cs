namespace Nornenia.Archive
{
    public static partial class DocumentDescriptionExtensions
    {
        /// <summary>The document's index field converted to T, or default(T) when it is missing or empty.</summary>
        public static T GetUserValue<T>(this IDocumentDescription document, string name)
        {
            return document.GetUserValue(name, default(T));
        }
    }
}
