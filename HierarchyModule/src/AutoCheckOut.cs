using System;
using Nornenia.Archive;

namespace HierarchyModule
{
    /// <summary>
    /// Keeps a document checked out to the session's user for the time of a using block (e.g. while a
    /// changed description is archived) and checks it in again at the end, but only when this object
    /// did the check-out: a document that was already checked out to the user stays checked out.
    /// </summary>
    internal sealed partial class AutoCheckOut : IDisposable
    {
        private readonly EID eid;
        private readonly INorneniaArchive archive;
        private bool checkedOutHere;

        internal AutoCheckOut(EID eid, IDocument document, INorneniaArchive archive)
        {
            if (eid == null) throw new ArgumentNullException(nameof(eid));
            if (archive == null) throw new ArgumentNullException(nameof(archive));
            this.eid = eid;
            this.archive = archive;

            bool wasCheckedIn = document == null || document.CheckOutStatus == CheckOutStatus.CheckedIn;
            CheckOutStatus status = archive.CheckOut(eid);
            if (status == CheckOutStatus.CheckedOutBy)
                throw new InvalidOperationException(string.Format("Document {0} is checked out by another user.", eid));
            checkedOutHere = wasCheckedIn && status == CheckOutStatus.CheckedOutToMe;
        }

        public void Dispose()
        {
            if (checkedOutHere)
            {
                checkedOutHere = false;
                archive.CheckIn(eid);
            }
        }
    }
}
