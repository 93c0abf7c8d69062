namespace Nornenia.Archive
{
    /// <summary>
    /// Names of the metadata entries that INorneniaArchive.RetrieveMetaData returns.
    /// </summary>
    public static partial class MD_Names
    {
        public const string PdfWatermarkMetaData = "PdfWatermark";
        public const string PdfHeaderMetaData = "PdfHeader";
        public const string PdfFooterMetaData = "PdfFooter";
    }
}
