namespace Nornenia.API
{
    public partial class ItemURI
    {
        /// <summary>
        /// The text that closes a root uri: the separator, the path key and "=" ("@path="), six
        /// characters that HierarchyModule's share-link count takes off before inserting desktop separators.
        /// </summary>
        public const string URL_WIN_PARAM_BEG = "@" + PARAM_PATH + "=";
    }
}
