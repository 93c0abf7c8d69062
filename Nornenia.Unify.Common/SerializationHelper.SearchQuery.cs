namespace Nornenia.Unify.Common
{
    // Saved and favourite searches are stored as JSON.
    public static partial class SerializationHelper
    {
        /// <summary>A search query from its JSON text (as <see cref="ToJSON{T}"/> writes it); null for empty text.</summary>
        public static Search.SearchQuery FromJSONSearchQuery(string json)
        {
            if (string.IsNullOrWhiteSpace(json))
                return null;
            return FromJSON<Search.SearchQuery>(json);
        }
    }
}
