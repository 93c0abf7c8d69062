/*
 * A serializable snapshot of a document for WebDAV listings: EID, document and WebDAV names,
 * content count, check-out status and deletion state; the debugger shows the first four fields.
 */
using System;
using System.Runtime.Serialization;
using System.Diagnostics;
using Nornenia.Archive;

namespace Nornenia.API.Result
{
    [DataContract]
	[DebuggerDisplay(@"Eid={Eid} ContentCount={ContentCount} WebDavName={WebDavName} DocumentName={DocumentName}")]
    public struct WebDavDocument
    {
        [DataMember]
        public string Eid;

        [DataMember]
        public string DocumentName;

        [DataMember]
        public string WebDavName;

        [DataMember]
        public int ContentCount;

        /// <summary>
        /// Reuses the archive's CheckOutStatus type, so it serializes as a member of that enum.
        /// </summary>
        [DataMember]
        public CheckOutStatus DocCheckOutStatus;

        /// <summary>
        /// to set whether Document is marked for deletion or not
        /// </summary>
        [DataMember]
        public Int16 DeletedState;
    }
}
