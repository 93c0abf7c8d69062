namespace Nornenia.Archive
{
    /// <summary>
    /// Logical state of a document in the archive's DocMain table (column Status): checked in, or
    /// checked out (locked) by a user since CheckOutDate. The auto-unlock job (AutoUnlockJob) reads the
    /// checked-out rows.
    /// </summary>
    public enum LogicalDocMainStatus
    {
        CheckedIn = 0,
        CheckedOut = 1,
    }
}
