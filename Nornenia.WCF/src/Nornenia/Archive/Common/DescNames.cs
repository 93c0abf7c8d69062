namespace Nornenia.Archive.Common
{
    /// <summary>
    /// Names of description values that the WCF service treats specially when it moves a document:
    /// the item name and the storage scheme id (kept as it is).
    /// </summary>
    public static partial class DescNames
    {
        public const string OBJECT_NAME = Nornenia.WCF.DocumentDescriptionProperties.DocumentName;
        public const string STORE_SCHEME_ID = "STORE_SCHEME_ID";
    }
}
