namespace Nornenia.Archive
{
    /// <summary>Kind of an archived document.</summary>
    public enum DocumentType
    {
        StandardDocument = 0,
        /// <summary>A file kept in the archive but not checked in as a version (working copy).</summary>
        file = 1,
        /// <summary>A checked-in document version.</summary>
        checkedInDocument = 2,
        /// <summary>A file archived for good (no further versions).</summary>
        archiveFile = 3,
    }
}
