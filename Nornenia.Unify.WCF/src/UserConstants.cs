namespace Nornenia.Unify.WCF
{
    /// <summary>
    /// Field names of the user module that the search hit converter reads from fulltext hits
    /// (SearchManager.HitConverter, alias Usr). Only the names a caller uses.
    /// </summary>
    public static partial class UserConstants
    {
        /// <summary>Fields of archived documents.</summary>
        public static partial class DocArchive
        {
            /// <summary>Fulltext property that carries the kind of the document type.</summary>
            public const string DOCUMENTTYPEKIND = "DOCUMENTTYPEKIND";
        }
    }
}
