// Stand-in for the archive server (stubs/ArchiveServer): the file of a content or extension.
using System;
using System.IO;
using Nornenia.Archive;

namespace Nornenia.ArchiveServer.Stub
{
    /// <summary>A file stored on the server (Id) or a client file sent with the next store (ClientFile).</summary>
    public partial class StubFileInfo : INorneniaFileInfo
    {
        public long Size { get; private set; }

        public FileID Id { get; private set; }

        public string Name { get; private set; }

        public Md5Value ClientMd5 { get; private set; }

        public Stream ClientFile { get; private set; }

        public bool Changed { get; private set; }

        /// <summary>True when the file is set at all (a stored file or a client file).</summary>
        public bool IsSet
        {
            get { return ClientFile != null || Id.Id != 0; }
        }

        public void SetClientFile(Stream file, string name, long size, Md5Value md5)
        {
            ClientFile = file ?? throw new ArgumentNullException(nameof(file));
            Name = name;
            Size = size;
            ClientMd5 = md5;
            Id = default(FileID);
            Changed = true;
        }

        public void ChangeClientFile(Stream file, long size, Md5Value md5)
        {
            SetClientFile(file, Name, size, md5);
        }

        public void ChangeClientFileName(string name)
        {
            Name = name;
            Changed = true;
        }

        public void SetServerFile(long id)
        {
            Id = new FileID(id);
            ClientFile = null;
            ClientMd5 = null;
            Changed = true;
        }

        public void SetServerFile(object other)
        {
            INorneniaFileInfo info = other as INorneniaFileInfo;
            if (info == null)
            {
                throw new ArgumentException("Expected an INorneniaFileInfo.", nameof(other));
            }
            if (info.ClientFile != null)
            {
                SetClientFile(info.ClientFile, info.Name, info.Size, info.ClientMd5);
                return;
            }
            SetServerFile(info.Id.Id);
            Name = info.Name;
            Size = info.Size;
        }

        /// <summary>Marks the file as the stored file <paramref name="id"/>, as read from the server.</summary>
        internal void Load(long id, string name, long size)
        {
            Id = new FileID(id);
            Name = name;
            Size = size;
            ClientFile = null;
            ClientMd5 = null;
            Changed = false;
        }
    }
}
