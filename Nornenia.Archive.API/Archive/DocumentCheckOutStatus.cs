namespace Nornenia.Archive
{
    /// <summary>
    /// The stored check-out state of a document, independent of the caller.
    /// </summary>
    public enum DocumentCheckOutStatus
    {
        CheckedIn = CheckOutStatus.CheckedIn,
        CheckedOut = CheckOutStatus.CheckedOutBy,
    }
}
