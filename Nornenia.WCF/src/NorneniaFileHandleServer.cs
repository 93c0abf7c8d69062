using System;
using Nornenia.Archive;

namespace Nornenia.WCF
{
    /// <summary>
    /// Server side of a NorneniaFileHandle: CacheFile is the name in the file cache; ArchFile, when
    /// set, is the archive file that CheckCache copies into the cache when the cache file is gone.
    /// </summary>
    public partial class NorneniaFileHandleServer : NorneniaFileHandle
    {
        public string CacheFile
        {
            get { return Id; }
            set { Id = value; }
        }

        public FileID? ArchFile { get; set; }

        /// <summary>A handle for a file just put into the cache under cacheFile.</summary>
        public static NorneniaFileHandleServer Create(string cacheFile)
        {
            if (string.IsNullOrEmpty(cacheFile))
            {
                throw new ArgumentException("cache file name is empty", nameof(cacheFile));
            }
            return new NorneniaFileHandleServer { CacheFile = cacheFile };
        }

        /// <summary>The server view of a handle a client sent back.</summary>
        public static NorneniaFileHandleServer Convert(NorneniaFileHandle handle)
        {
            if (handle == null || string.IsNullOrEmpty(handle.Id))
            {
                throw new ArgumentException("file handle is empty", nameof(handle));
            }
            var server = handle as NorneniaFileHandleServer;
            return server ?? new NorneniaFileHandleServer { CacheFile = handle.Id };
        }
    }
}
