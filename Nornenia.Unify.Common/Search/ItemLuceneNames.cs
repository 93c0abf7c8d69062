namespace Nornenia.Unify.Common.Search
{
    /// <summary>Names of the item properties in the fulltext index, for search parameters and sorts on items.</summary>
    public static partial class ItemLuceneNames
    {
        public const string ItemUri = "itemuri";
        public const string UriDel = "uridel";
        public const string Format = "format";
        public const string Modified = "modified";
        /// <summary>Field holding the item kinds (document, folder ...) of the new index layout.</summary>
        public const string FullTextCommonnamesNew = "fulltextcommonnames";
    }
}
