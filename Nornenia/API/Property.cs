namespace Nornenia.API
{
    /// <summary>
    /// Names of document properties: keys of <c>Nornenia.API.Result.DocumentRow.Properties</c>, which
    /// holds a document row's columns by column name (ResultBoxModule reads the storage path,
    /// the rendition and the MIME type of a basket document through them).
    /// </summary>
    public static partial class Property
    {
        public const string PATH = "PATH";
        public const string DB_RENDITION = "DB_RENDITION";
        public const string MIMETYPE = "MIMETYPE";
    }
}
