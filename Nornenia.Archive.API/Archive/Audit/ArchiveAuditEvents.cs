namespace Nornenia.Archive.Audit
{
    /// <summary>Events of archived documents written to the archive's audit log.</summary>
    public enum ArchiveAuditEvents
    {
        DocumentLinked = 1,
        DocumentUnlinked = 2,
        DocumentDeletedLogical = 3,
        DocumentRestored = 4,
    }
}
