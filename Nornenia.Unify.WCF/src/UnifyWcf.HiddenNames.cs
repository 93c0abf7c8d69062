namespace Nornenia.Unify.WCF
{
    // Texts that GetElementInternal, GetDocumentInternal, GetMultipleDocuments and GetDocumentsBySearchUri/Query
    // pass to the log calls and to CreateItemUri (entry/exit markers, method names, an error text). Their values
    // are hidden; they stay unset (null), so those log lines carry no text for them.
    public partial class UnifyWcf
    {
        private static readonly string LogEntryMarker;
        private static readonly string LogExitMarker;
        private static readonly string GetElementInternalName;
        private static readonly string GetDocumentInternalName;
        private static readonly string GetMultipleDocumentsName;
        private static readonly string DocumentLoadErrorText;
    }
}
