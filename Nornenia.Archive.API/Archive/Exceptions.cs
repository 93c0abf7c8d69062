using System;

namespace Nornenia.Archive
{
    /// <summary>The archive holds no document with the given EID (or it is not visible to the caller).</summary>
    [Serializable]
    public partial class DocumentNotFoundException : Exception
    {
        /// <param name="sender">The object that looked the document up (may be null).</param>
        /// <param name="eid">Text of the EID looked for (may be null).</param>
        public DocumentNotFoundException(object sender, string eid)
            : base(string.IsNullOrEmpty(eid) ? "Document not found." : string.Format("Document '{0}' not found.", eid))
        {
            Sender = sender;
            Eid = eid;
        }

        public object Sender { get; private set; }

        public string Eid { get; private set; }
    }

    /// <summary>The document may not be deleted or changed before its retention date.</summary>
    [Serializable]
    public partial class DocumentIsProtectedException : Exception
    {
        public DocumentIsProtectedException(string eid, DateTime retentionDate)
            : base(string.Format("Document '{0}' is protected until {1:yyyy-MM-dd}.", eid, retentionDate))
        {
            Eid = eid;
            RetentionDate = retentionDate;
        }

        public string Eid { get; private set; }

        public DateTime RetentionDate { get; private set; }
    }

    /// <summary>The document was changed after the time the caller based its request on.</summary>
    [Serializable]
    public partial class DocumentIsModifiedException : Exception
    {
        public DocumentIsModifiedException(string eid, DateTime lastModified)
            : base(string.Format("Document '{0}' was modified at {1:yyyy-MM-dd HH:mm:ss}.", eid, lastModified))
        {
            Eid = eid;
            LastModified = lastModified;
        }

        public string Eid { get; private set; }

        public DateTime LastModified { get; private set; }
    }

    /// <summary>A long-running archive operation was stopped by the caller (a callback returned false).</summary>
    [Serializable]
    public partial class UserAbortException : Exception
    {
        public UserAbortException(string message)
            : base(message)
        {
        }
    }
}
