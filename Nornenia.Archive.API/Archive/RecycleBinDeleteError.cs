namespace Nornenia.Archive
{
    /// <summary>
    /// Outcome of the last delete/purge attempt on a recycle-bin row (column ERR of {scheme}.recycle),
    /// written by the clean-up job (CleanUpJob.ProcessRecycleBin).
    /// </summary>
    public enum RecycleBinDeleteError
    {
        /// <summary>Deleted/purged, or not tried yet.</summary>
        Ok = 0,
        /// <summary>Failed; retried later (RETRY_DATE).</summary>
        Error = 1,
        /// <summary>The archive refused the purge of a checked-in item: retention date not reached.</summary>
        ErrorPurgeRejectedRetain = 2,
        /// <summary>The archive refused the delete of an item never checked in: retention date not reached.</summary>
        ErrorDeleteRejectedRetain = 3,
    }
}
