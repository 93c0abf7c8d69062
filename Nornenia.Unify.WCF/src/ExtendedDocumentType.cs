namespace Nornenia.Unify.WCF
{
    /// <summary>
    /// What kind of documents a site's folders hold (GetFolderItemsBySiteType lists only the Base sites' folders):
    /// plain documents (Base), or mails of the mailbox hierarchy.
    /// </summary>
    internal enum ExtendedDocumentType
    {
        Base = 0,
        Mail = 1
    }
}
