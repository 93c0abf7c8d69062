/*
 * Represents one HSM file as a content item, so a viewer can list it by id and name without
 * reading the file. The constructor stores the numeric id and wraps it, together with the name, in
 * an HSMPseudoNorneniaFileInfo whose FileID is built from the same id. It also creates an empty
 * user-property dictionary. ConId, File and UserProps expose that state, and a few other members
 * return fixed values.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Nornenia.Archive.Viewer.ViewContexts {
    public class HSMPseudoContent : IContent {
        /// <summary>
        /// This value is the source of both ConId and the FileID, so the two always name the same
        /// number.
        /// </summary>
        private long hsmid;
        /// <summary>
        /// Created empty and returned directly by UserProps, so entries that callers add stay on
        /// this content.
        /// </summary>
        private Dictionary<string, IDescValue> descValuesContent;
        private INorneniaFileInfo file;

        public HSMPseudoContent(long hsmid, string name) {
            this.hsmid = hsmid;
            // Built once here. File returns this same instance on every read.
            this.file = new HSMPseudoNorneniaFileInfo(name, new FileID(hsmid));
            this.descValuesContent = new Dictionary<string, IDescValue>();
        }

        public string ConId {
            get {
                // Plain decimal text of the id. For example, hsmid 4711 gives ConId "4711".
                return this.hsmid.ToString();
            }
        }

        public INorneniaFileInfo File {
            get {
                return this.file;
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
        }

        public int Version {
            get {
                throw new NotImplementedException();
            }
        }

        public DateTime LastModifiedDate {
            get {
                // Always DateTime.MinValue, because no modification time is held.
                return DateTime.MinValue;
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

        public int ExtensionCount {
            get {
                throw new NotImplementedException();
            }
        }

        public int ColdformFile {
            get {
                // Reads give 0.
                return 0;
            }
            set {
                throw new NotImplementedException();
            }
        }

        public string OcrReference {
            get {
                throw new NotImplementedException();
            }
            set {
                throw new NotImplementedException();
            }
        }

        public bool Changed {
            get {
                throw new NotImplementedException();
            }
        }

        public int Order {
            get {
                throw new NotImplementedException();
            }
            set {
                throw new NotImplementedException();
            }
        }

        public bool IsOcrContent() {
            throw new NotImplementedException();
        }

        public EFormType EformType {
            get {
                // Reads give EFormType.Unknown.
                return EFormType.Unknown;
            }
            set {
                throw new NotImplementedException();
            }
        }

        public ConRetrieveActions Action {
            get {
                throw new NotImplementedException();
            }
            set {
                throw new NotImplementedException();
            }
        }

        public string ActionParam {
            get {
                throw new NotImplementedException();
            }
            set {
                throw new NotImplementedException();
            }
        }

        public ContentType ContentType {
            get {
                throw new NotImplementedException();
            }
            set {
                throw new NotImplementedException();
            }
        }

        public IDictionary<string, IDescValue> UserProps {
            get {
                return this.descValuesContent;
            }
        }

        public IList<IExtension> Extensions {
            get {
                throw new NotImplementedException();
            }
        }

        public int? CreatorId {
            get {
                throw new NotImplementedException();
            }
        }

        public int? LastModifiedId {
            get {
                throw new NotImplementedException();
            }
        }

        public void DeleteExtByID(string extID) {
            throw new NotImplementedException();
        }

        public IExtension GetExtByID(string extID) {
            throw new NotImplementedException();
        }

        public IExtension FindExtByType(ExtensionType extType) {
            // Returns null for every ExtensionType, as if the content had no extensions.
            return null;
        }

        public bool HasSpecialExtension(ExtensionType type) {
            throw new NotImplementedException();
        }

        public IContent CreateTemplate() {
            throw new NotImplementedException();
        }

        public T GetUserValue<T>(string name, T defValue) {
            throw new NotImplementedException();
        }

        public T GetValue<T>(string name, T defValue) {
            throw new NotImplementedException();
        }
    }
}
