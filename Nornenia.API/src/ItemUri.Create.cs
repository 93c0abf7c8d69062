namespace Nornenia.API
{
    // UnifyWcf.DocTemplate_CreateOrGet calls CommonItemURI.Create(text) for the user and the document of the request.
    public partial class ItemURI
    {
        /// <summary>
        /// The item uri of a text (trimmed), or null when the text is empty or is no item uri (callers that
        /// need one check for null and refuse the request).
        /// </summary>
        public static ItemURI Create(string text)
        {
            return text?.Trim().ToItemURIOrDefault();
        }
    }
}
