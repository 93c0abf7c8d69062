namespace Nornenia.Unify.WCF
{
    /// <summary>
    /// Item ids of the Access-Unify root items that site item uris contain ("&lt;id&gt;."): the folders root (10000, one
    /// of the fixed session ids of the folders tree in UnifyWcf), and the favourite-searches and mail roots
    /// (this project's own numbers).
    /// </summary>
    internal static class AUItemID
    {
        public const int FoldersRootItemsID = 10000;
        public const int FavoriteSearchesRootItemsID = 10001;
        public const int AccessUnifyMailRootItemsID = 10002;

        public const string FoldersRootItemsIDString = "10000";
        public const string FavoriteSearchesRootItemsIDString = "10001";
        public const string AccessUnifyMailRootItemsIDString = "10002";
    }
}
