namespace Nornenia.API
{
    public partial class ItemURI
    {
        /// <summary>
        /// Start of the uri of a search form on a hierarchy root (see <see cref="FavoritesSearchUri"/>): favourite-search
        /// session ids begin with it.
        /// </summary>
        public const string SEARCH_FORM_AU_HISROOT_UPPER = FavoritesSearchUri;

        /// <summary>The authority part of the uri text: what stands between "://" and the first '@' or '/' (empty when none).</summary>
        public string Host
        {
            get
            {
                string text = ShortUrl ?? string.Empty;
                int start = text.IndexOf("://", System.StringComparison.Ordinal);
                start = start < 0 ? 0 : start + 3;
                int end = text.IndexOfAny(new[] { '@', '/' }, start);
                return end < 0 ? text.Substring(start) : text.Substring(start, end - start);
            }
        }

        /// <summary>For a document: the module and its EID ("module://eid"); null for a uri without EID.</summary>
        public string ItemTypeAndDatabaseAndEID
        {
            get { return HasEid ? Module + "://" + TextEid : null; }
        }
    }
}
