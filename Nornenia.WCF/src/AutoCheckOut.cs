using System;
using Nornenia.Archive;

namespace Nornenia.WCF
{
    /// <summary>
    /// Checks a document out for the duration of a using block and checks it in again at the end,
    /// unless it was already checked out to the caller before (then it stays so) or
    /// <see cref="KeepCheckedOut"/> was called (e.g. the cloud-sync user keeps it).
    /// A document checked out by another user cannot be changed: the constructor throws.
    /// </summary>
    public sealed partial class AutoCheckOut : IDisposable
    {
        private readonly EID _eid;
        private readonly INorneniaArchive _archive;
        private bool _checkInOnDispose;

        public AutoCheckOut(EID eid, IDocument document, INorneniaArchive archive)
        {
            if (eid == null) throw new ArgumentNullException(nameof(eid));
            if (archive == null) throw new ArgumentNullException(nameof(archive));
            _eid = eid;
            _archive = archive;

            bool wasCheckedIn = document == null || document.CheckOutStatus == CheckOutStatus.CheckedIn;
            CheckOutStatus status = archive.CheckOut(eid);
            if (status == CheckOutStatus.CheckedOutBy)
            {
                throw new InvalidOperationException(string.Format("Document {0} is checked out by another user.", eid));
            }
            _checkInOnDispose = wasCheckedIn && status == CheckOutStatus.CheckedOutToMe;
        }

        /// <summary>Leaves the document checked out when the block ends.</summary>
        public void KeepCheckedOut()
        {
            _checkInOnDispose = false;
        }

        public void Dispose()
        {
            if (_checkInOnDispose)
            {
                _checkInOnDispose = false;
                _archive.CheckIn(_eid);
            }
        }
    }
}
