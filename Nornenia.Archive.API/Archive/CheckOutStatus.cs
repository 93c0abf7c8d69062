namespace Nornenia.Archive
{
    /// <summary>
    /// Check-out state of a document as seen by the calling user. CheckedIn and CheckedOutBy have the
    /// numbers of the stored states (<see cref="DocumentCheckOutStatus"/>): a document checked out by
    /// someone else counts as checked out for every other caller.
    /// </summary>
    public enum CheckOutStatus
    {
        CheckedIn = 0,
        CheckedOutBy = 1,
        CheckedOutToMe = 2,
        /// <summary>Checked in by another user than the one who checked it out.</summary>
        ForeignCheckedIn = 3,
    }
}
