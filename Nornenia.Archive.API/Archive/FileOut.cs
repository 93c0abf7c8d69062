using System;
using System.IO;

namespace Nornenia.Archive
{
    /// <summary>
    /// A file read from the archive server: its stream, name, size and stored checksum. The caller owns
    /// it; disposing it closes the stream.
    /// </summary>
    public partial class FileOut : IDisposable
    {
        public FileOut(Stream file, string fileName, long size, Md5Value md5)
        {
            File = file;
            FileName = fileName;
            Size = size;
            Md5 = md5;
        }

        public Stream File { get; private set; }

        public string FileName { get; private set; }

        public long Size { get; private set; }

        public Md5Value Md5 { get; private set; }

        public void Dispose()
        {
            if (File != null)
            {
                File.Dispose();
                File = null;
            }
        }
    }
}
