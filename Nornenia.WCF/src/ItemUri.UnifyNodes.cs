namespace Nornenia.WCF
{
    // The item uris of the virtual nodes of the Unify tree ("ut://" uris). The list operations
    // answer them without a folder query: the root base and the numeric tenant forms (ut://0,
    // ut://-1) give empty lists; the other nodes have no element list.
    public partial class ItemUri
    {
        public const string UnifyRootBase = "ut://root";
        public const string UnifyItemTenants = "ut://tenants";
        public const string UnifySearchEngines = "ut://searchengines";
        public const string UnifySearchFolders = "ut://searchfolders";
        /// <summary>Prefix of the search template nodes (ut://searchtemplates/&lt;id&gt;).</summary>
        public const string UnifySearchTemplates = "ut://searchtemplates";
    }
}
