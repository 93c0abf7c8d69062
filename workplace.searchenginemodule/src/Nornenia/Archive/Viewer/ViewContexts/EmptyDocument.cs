/*
 * Supplies a document with no contents, for views that have nothing to show. It reports zero
 * contents, no content of any type, a default EID, not deleted, not shelved, a standard type, and
 * no retention date or storage scheme. Check-out status is CheckedOutBy, with an empty user and
 * machine and no user id or date.
 */
using System;
using System.Collections.Generic;
using Nornenia.Archive;

namespace Nornenia.Archive.Viewer.ViewContexts
{
    public class EmptyDocument : IDocument, IDocumentDescription
    {

        public EmptyDocument()
        {
        }

        /// <summary>
        /// Each read returns a new empty list, so items added to it are lost and ContentCount stays
        /// 0.
        /// </summary>
        public IList<IContent> Contents
        {
            get
            {
                return new List<IContent>();
            }
        }

        public IDocument CreateTemplate()
        {
            throw new NotImplementedException();
        }

        public void DeleteContentByID(string conID)
        {
            throw new NotImplementedException();
        }

        public IContent GetContentByID(string conID)
        {
            throw new NotImplementedException();
        }

        public short Archive
        {
            get { throw new NotImplementedException(); }
        }

        public short ArchiveUnit
        {
            get { throw new NotImplementedException(); }
        }

        public bool Changed
        {
            get { throw new NotImplementedException(); }
        }

        public string CheckOutMachine
        {
            get { return ""; }
        }

        /// <summary>
        /// Combined with the empty CheckOutUser and CheckOutMachine, this reports a check-out by an
        /// unnamed holder.
        /// </summary>
        public CheckOutStatus CheckOutStatus
        {
            get { return CheckOutStatus.CheckedOutBy; }
        }

        public string CheckOutUser
        {
            get { return ""; }
        }

        public int ContentCount
        {
            get { return 0; }
        }

        public DateTime CreationDate
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        public string Creator
        {
            get { throw new NotImplementedException(); }
        }

        public string DocID
        {
            get { throw new NotImplementedException(); }
        }

        public Nornenia.Archive.EID Eid
        {
            // Every read builds a new default-constructed EID.
            get { return new EID(); }
        }

        public bool ExtensionExists
        {
            get { throw new NotImplementedException(); }
        }

        public T GetUserValue<T>(string name, T defValue)
        {
            throw new NotImplementedException();
        }

        public T GetValue<T>(string name, T defValue)
        {
            throw new NotImplementedException();
        }

        public DateTime LastModifiedDate
        {
            get { throw new NotImplementedException(); }
        }

        public string LastModifiedMachine
        {
            get { throw new NotImplementedException(); }
        }

        public string LastModifiedUser
        {
            get { throw new NotImplementedException(); }
        }

        public IDictionary<string, IDescValue> UserProps
        {
            get { throw new NotImplementedException(); }
        }

        public int Version
        {
            get { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Returns false for every ContentType, which matches the empty Contents.
        /// </summary>
        public bool HasContent(ContentType type) {
            return false;
        }

        public int? ExplicitRetentionTimeMonths
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        public DateTime? ExplicitRetentionDate
        {
            get { return (DateTime?)null; }
            // The setter discards the value, so the getter keeps returning null.
            set
            {
            }
        }

        public int ExplicitStorageSchemeId
        {
            get { return 0; }
            // Assignments are ignored, and reads always give 0.
            set
            {
            }
        }

        public int? DocCreatorId
        {
            get { throw new NotImplementedException(); }
        }

        public int? LastModifiedId
        {
            get { throw new NotImplementedException(); }
        }

        public bool IsShelvedVersion
        {
            get { return false; }
        }

        /// <summary>
        /// Reads always give StandardDocument, whatever was assigned.
        /// </summary>
        public DocumentType DocumentType
        {
            get
            {
                return DocumentType.StandardDocument;
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        public short DeletedState
        {
            // A DeletedState of 0 is consistent with IsDeleted returning false.
            get { return 0; }
        }

        public bool IsDeleted
        {
            get { return false; }
        }

        public int? CheckOutUserId
        {
            // A null id and a null date accompany the unnamed check-out reported above.
            get { return null; }
        }

        public DateTime? CheckOutDate
        {
            get { return null; }
        }
    }
}
