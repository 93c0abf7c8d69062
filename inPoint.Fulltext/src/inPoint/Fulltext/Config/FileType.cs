namespace inPoint.Fulltext.Config
{
    /// <summary>
    /// When adding new type, please also refresh FullTextConfig classes
    /// </summary>
    public enum FileTypePredefined
    {
        /// <summary>
        /// Values are implicit by position, so new entries go at the end to keep stored numbers
        /// valid.
        /// </summary>
        iFilter,
        Custom,
        Text,
        XmlClean,
        Msg,
        Empty,
        PdfBox,
        iFilterHS,
        iFilterIntraFind,
        Exclude,
        Remote,
        XPath,
        Zip,
        SevenZip
    }

    public enum ProcessArchitecture
    {
        /// <summary>
        /// xAny means no preference between 32-bit and 64-bit processes.
        /// </summary>
        xAny, x32, x64
    }
}
