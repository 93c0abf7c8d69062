namespace Nornenia.Archive
{
    /// <summary>
    /// Kind of a content extension. Several callers use different names for the same kind; each name
    /// points at one value.
    /// </summary>
    public enum ExtensionType
    {
        Unknown = 0,
        ExtPDF = 1,
        PDF = ExtPDF,
        PdfExtension = ExtPDF,
        ExtTif = 2,
        TiffExtension = ExtTif,
        ExtTrs = 3,
        ExtThumbnail = 4,
        KeyData = 5,
        NorneniaPart = 6,
        SemScanExtension = 7,
    }
}
