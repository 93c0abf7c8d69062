namespace Nornenia.Archive
{
    /// <summary>
    /// An extension of a content: a further file stored beside it (PDF or TIFF rendition, OCR text,
    /// thumbnail, key data).
    /// </summary>
    public partial interface IExtension
    {
        ExtensionType ExType { get; set; }
        INorneniaFileInfo File { get; }
    }
}
