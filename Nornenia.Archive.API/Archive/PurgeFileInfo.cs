using System;

namespace Nornenia.Archive
{
    /// <summary>
    /// One file removed by INorneniaArchive.Purge, handed to the caller's callback. A null File marks the
    /// final entry for the whole document.
    /// </summary>
    public partial class PurgeFileInfo
    {
        public PurgeFileInfo(FileID? file, long size, DateTime modified, Exception error)
        {
            File = file;
            Size = size;
            Modified = modified;
            Error = error;
        }

        public FileID? File { get; private set; }

        public long Size { get; private set; }

        public DateTime Modified { get; private set; }

        public Exception Error { get; private set; }
    }
}
