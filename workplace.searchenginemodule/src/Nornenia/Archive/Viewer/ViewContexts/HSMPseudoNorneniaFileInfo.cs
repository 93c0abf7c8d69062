/*
 * Describes an HSM file by name and FileID only, serving as the File of an HSMPseudoContent. Both
 * values are fixed at construction and returned by Name and Id.
 */
using System;
using System.IO;

namespace Nornenia.Archive.Viewer.ViewContexts {
    public class HSMPseudoNorneniaFileInfo : INorneniaFileInfo {
        private string name;
        private FileID id;

        /// <summary>
        /// Stores the arguments as given. HSMPseudoContent passes a FileID built from its own
        /// numeric id, so Id and the content's ConId name the same number.
        /// </summary>
        public HSMPseudoNorneniaFileInfo(string name, FileID fileId) {
            this.name = name;
            this.id = fileId;
        }

        public long Size {
            get {
                throw new NotImplementedException();
            }
        }

        public FileID Id {
            get {
                return this.id;
            }
        }

        public string Name {
            get {
                return this.name;
            }
        }

        public Md5Value ClientMd5 {
            get {
                throw new NotImplementedException();
            }
        }

        public Stream ClientFile {
            get {
                throw new NotImplementedException();
            }
        }

        public bool Changed {
            get {
                throw new NotImplementedException();
            }
        }

        public void SetClientFile(Stream file, string name, long size, Md5Value md5) {
            throw new NotImplementedException();
        }

        public void ChangeClientFile(Stream file, long size, Md5Value md5) {
            throw new NotImplementedException();
        }

        public void ChangeClientFileName(string name) {
            throw new NotImplementedException();
        }

        public void SetServerFile(long id) {
            throw new NotImplementedException();
        }

        public void SetServerFile(object other) {
            throw new NotImplementedException();
        }
    }
}
