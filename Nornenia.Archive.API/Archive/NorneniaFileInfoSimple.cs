using System;
using System.IO;

namespace Nornenia.Archive
{
    /// <summary>
    /// A file info made on the client: either a client stream to upload or a reference to a file that is
    /// already stored on the server.
    /// </summary>
    public partial class NorneniaFileInfoSimple : INorneniaFileInfo
    {
        private FileID id;
        private bool changed;

        /// <summary>
        /// Takes the stream from its current position; the size is the stream's length and the checksum is
        /// computed from it, after which the stream is put back at position 0.
        /// </summary>
        public NorneniaFileInfoSimple(Stream file, string name)
        {
            if (file == null)
            {
                throw new ArgumentNullException(nameof(file));
            }
            SetClientFile(file, name, file.Length, Md5Value.CreateMD5(file, true));
        }

        public long Size { get; private set; }

        public FileID Id
        {
            get { return id; }
        }

        public string Name { get; private set; }

        public Md5Value ClientMd5 { get; private set; }

        public Stream ClientFile { get; private set; }

        public bool Changed
        {
            get { return changed; }
        }

        public void SetClientFile(Stream file, string name, long size, Md5Value md5)
        {
            ClientFile = file;
            Name = name;
            Size = size;
            ClientMd5 = md5;
            id = default(FileID);
            changed = true;
        }

        public void ChangeClientFile(Stream file, long size, Md5Value md5)
        {
            SetClientFile(file, Name, size, md5);
        }

        public void ChangeClientFileName(string name)
        {
            Name = name;
            changed = true;
        }

        public void SetServerFile(long id)
        {
            this.id = new FileID(id);
            ClientFile = null;
            ClientMd5 = null;
            changed = true;
        }

        /// <summary>Refers to the same server file as another file info.</summary>
        public void SetServerFile(object other)
        {
            INorneniaFileInfo info = other as INorneniaFileInfo;
            if (info == null)
            {
                throw new ArgumentException("Expected an INorneniaFileInfo.", nameof(other));
            }
            SetServerFile(info.Id.Id);
            Name = info.Name;
            Size = info.Size;
        }
    }
}
