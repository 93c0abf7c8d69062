namespace Nornenia.WCF
{
    /// <summary>
    /// Names of document description values read through IDocumentDescription.GetValue: the document
    /// name is the index value "Name" (as DocumentFields.Name in WebDavGetDocuments).
    /// </summary>
    public static partial class DocumentDescriptionProperties
    {
        public const string DocumentName = "Name";
    }
}
