/*
 * Holds a document made of HSM file entries instead of an archive record. ViewContextHSM creates
 * it, sets it as the context's document and fills it through AddContent, adding one
 * HSMPseudoContent per requested file id. Contents and ContentCount reflect that list. The
 * document reports archive and unit -1, a default EID, standard type and not deleted. Its
 * check-out is reported as CheckedOutBy the fixed user "hsmCannotFetch".
 */
using System;
using System.Collections.Generic;

namespace Nornenia.Archive.Viewer.ViewContexts {
    public class HSMPseudoDocument : IDocument, IDocumentDescription {
        /// <summary>
        /// Filled through AddContent. Contents returns this same list, so anything added through
        /// either path is counted by ContentCount.
        /// </summary>
        private List<IContent> contents;

        public HSMPseudoDocument(ViewContextHSM context) {
            this.contents = new List<IContent>();
        }

        public IList<IContent> Contents {
            get {
                return this.contents;
            }
        }

        public IContent GetContentByID(string conID) {
            throw new NotImplementedException();
        }

        public bool HasContent(ContentType type) {
            throw new NotImplementedException();
        }

        public void DeleteContentByID(string conID) {
            throw new NotImplementedException();
        }

        public IDocument CreateTemplate() {
            throw new NotImplementedException();
        }

        public EID Eid {
            get {
                // Every read builds a new default EID, because no archive identity exists for
                // these files.
                return new EID();
            }
        }

        public short Archive {
            get {
                // Archive and ArchiveUnit both return -1, so the document has no archive location.
                return -1;
            }
        }

        public short ArchiveUnit {
            get {
                return -1;
            }
        }

        public string DocID {
            get {
                throw new NotImplementedException();
            }
        }

        public string Creator {
            get {
                throw new NotImplementedException();
            }
        }

        public DateTime CreationDate {
            get {
                throw new NotImplementedException();
            }
            set {
                throw new NotImplementedException();
            }
        }

        public CheckOutStatus CheckOutStatus {
            get {
                return CheckOutStatus.CheckedOutBy;
            }
        }

        public string CheckOutUser {
            get {
                // Together with CheckOutStatus.CheckedOutBy and the empty machine, this reports a
                // check-out by this fixed user name.
                return "hsmCannotFetch";
            }
        }

        public string CheckOutMachine {
            get {
                return "";
            }
        }

        public int Version {
            get {
                throw new NotImplementedException();
            }
        }

        public DateTime LastModifiedDate {
            get {
                throw new NotImplementedException();
            }
        }

        public string LastModifiedUser {
            get {
                throw new NotImplementedException();
            }
        }

        public string LastModifiedMachine {
            get {
                throw new NotImplementedException();
            }
        }

        public bool ExtensionExists {
            get {
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Counts the same list that Contents returns. For example, after AddContent for ids 12 and
        /// 34 the count is 2.
        /// </summary>
        public int ContentCount { get { return this.contents.Count; } }

        public bool Changed {
            get {
                throw new NotImplementedException();
            }
        }

        public System.Collections.Generic.IDictionary<string, IDescValue> UserProps {
            get {
                throw new NotImplementedException();
            }
        }

        public T GetUserValue<T>(string name, T defValue) {
            throw new NotImplementedException();
        }

        public T GetValue<T>(string name, T defValue) {
            throw new NotImplementedException();
        }

        public int? ExplicitRetentionTimeMonths {
            get {
                throw new NotImplementedException();
            }
            set {
                throw new NotImplementedException();
            }
        }

        public DateTime? ExplicitRetentionDate {
            get {
                return (DateTime?)null;
            }
            // The setter ignores the value, and the getter always gives null.
            set {
            }
        }

        public int ExplicitStorageSchemeId {
            get {
                return 0;
            }
            // Assignments are discarded, and reads always give 0.
            set {
            }
        }

        public int? DocCreatorId {
            get {
                throw new NotImplementedException();
            }
        }

        public int? LastModifiedId {
            get {
                throw new NotImplementedException();
            }
        }

        public bool IsShelvedVersion {
            get {
                throw new NotImplementedException();
            }
        }

        public DocumentType DocumentType {
            get {
                return DocumentType.StandardDocument;
            }
            set {
                throw new NotImplementedException();
            }
        }

        public short DeletedState {
            get {
                return 0;
            }
        }

        public bool IsDeleted {
            get { return false; }
        }

        public int? CheckOutUserId {
            get { return null; }
        }

        public DateTime? CheckOutDate {
            get { return null; }
        }

        /// <summary>
        /// Widens the int id to the long that HSMPseudoContent takes. Entries keep call order, and
        /// a repeated id is added again.
        /// </summary>
        internal void AddContent(int hsmid, string name)
        {
            contents.Add(new HSMPseudoContent(hsmid, name));
        }
    }
}
