using System;
using System.IO;
using System.Linq;

namespace inPoint.Common
{
    /// <summary>
    /// File cache of the services for files that move in chunks: uploads that arrive part by part
    /// (<see cref="UploadStart"/>, <see cref="UploadChunk"/>, <see cref="UploadChunkOffSet"/>), and
    /// files fetched from the archive or made by the server that clients download part by part
    /// (<see cref="AddFile(Stream, string)"/>, <see cref="DownloadChunk"/>). Every cached file has an id
    /// (its file name in the cache folder) and may have an info file beside it (the services keep the
    /// MD5 of the content there). Files not written for longer than the expiry time are removed when
    /// new files are added.
    /// </summary>
    public partial class ChunkingHelper
    {
        /// <summary>Ending of the info file that belongs to a cached file.</summary>
        public const string InfoFileExtension = ".info";

        private readonly object sync = new object();

        /// <param name="directory">Folder of the cache; created when missing.</param>
        /// <param name="expiryMinutes">Minutes after the last write after which a cached file is removed (0 or less: never).</param>
        /// <param name="maxDownloadSizeKb">Largest part one <see cref="DownloadChunk"/> call returns, in KB (0 or less: no limit).</param>
        public ChunkingHelper(string directory, int expiryMinutes, int maxDownloadSizeKb)
        {
            if (string.IsNullOrEmpty(directory))
            {
                throw new ArgumentNullException(nameof(directory));
            }
            Directory = directory;
            Expiry = expiryMinutes > 0 ? TimeSpan.FromMinutes(expiryMinutes) : TimeSpan.Zero;
            MaxDownloadSizeKb = maxDownloadSizeKb;
            InMemoryPrefix = "inmemory:";
        }

        public string Directory { get; private set; }

        public TimeSpan Expiry { get; private set; }

        public int MaxDownloadSizeKb { get; private set; }

        /// <summary>Prefix that marks a "file path" as the id of an upload held in this cache.</summary>
        public string InMemoryPrefix { get; private set; }

        /// <summary>A new id for a cached file (a GUID: hex digits and '-').</summary>
        public static string GenerateID()
        {
            return Guid.NewGuid().ToString("D");
        }

        /// <summary>Starts an upload with its first part and returns the id of the new cached file.</summary>
        public string UploadStart(byte[] data)
        {
            string id = GenerateID();
            lock (sync)
            {
                PrepareDirectory();
                using (FileStream file = new FileStream(PathOf(id), FileMode.CreateNew, FileAccess.Write, FileShare.Read))
                {
                    Write(file, data);
                }
            }
            return id;
        }

        /// <summary>Appends a part to an upload.</summary>
        public void UploadChunk(string id, byte[] data)
        {
            lock (sync)
            {
                using (FileStream file = new FileStream(ExistingPathOf(id), FileMode.Append, FileAccess.Write, FileShare.Read))
                {
                    Write(file, data);
                }
            }
        }

        /// <summary>Writes a part of an upload at <paramref name="offset"/> (parts may arrive in any order).</summary>
        public void UploadChunkOffSet(string id, byte[] data, long offset)
        {
            if (offset < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(offset));
            }
            lock (sync)
            {
                using (FileStream file = new FileStream(ExistingPathOf(id), FileMode.Open, FileAccess.Write, FileShare.Read))
                {
                    file.Position = offset;
                    Write(file, data);
                }
            }
        }

        /// <summary>
        /// Up to <paramref name="length"/> bytes of the cached file from <paramref name="offset"/>; fewer
        /// at the end of the file, none after it. A length above the download limit is refused.
        /// </summary>
        public byte[] DownloadChunk(string id, long offset, int length)
        {
            if (offset < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(offset));
            }
            if (length < 0 || (MaxDownloadSizeKb > 0 && length > (long)MaxDownloadSizeKb * 1024))
            {
                throw new ArgumentOutOfRangeException(nameof(length), "A part may hold at most " + MaxDownloadSizeKb + " KB.");
            }
            using (FileStream file = new FileStream(ExistingPathOf(id), FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            {
                if (offset >= file.Length)
                {
                    return new byte[0];
                }
                file.Position = offset;
                int count = (int)Math.Min(length, file.Length - offset);
                byte[] buffer = new byte[count];
                int read = 0;
                while (read < count)
                {
                    int n = file.Read(buffer, read, count - read);
                    if (n == 0)
                    {
                        break;
                    }
                    read += n;
                }
                if (read < count)
                {
                    Array.Resize(ref buffer, read);
                }
                return buffer;
            }
        }

        /// <summary>True when the cached file exists.</summary>
        public bool Exists(string id)
        {
            return File.Exists(PathOf(id));
        }

        /// <summary>Removes the cached file and its info file; true when the file was there.</summary>
        public bool Clean(string id)
        {
            string path = PathOf(id);
            lock (sync)
            {
                bool existed = File.Exists(path);
                DeleteQuietly(path);
                DeleteQuietly(path + InfoFileExtension);
                return existed;
            }
        }

        /// <summary>
        /// Copies <paramref name="file"/> (from its current position) into the cache under
        /// <paramref name="name"/> (a new id when empty), replacing a file of that name, and returns the id.
        /// </summary>
        public string AddFile(Stream file, string name)
        {
            if (file == null)
            {
                throw new ArgumentNullException(nameof(file));
            }
            string id = string.IsNullOrEmpty(name) ? GenerateID() : name;
            string path = PathOf(id);
            lock (sync)
            {
                PrepareDirectory();
                using (FileStream target = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.Read))
                {
                    file.CopyTo(target);
                }
            }
            return id;
        }

        /// <summary>
        /// Puts the file at <paramref name="path"/> into the cache under a new id and returns the id;
        /// <paramref name="move"/> moves it (the original is gone afterwards), otherwise it is copied.
        /// </summary>
        public string AddFile(string path, bool move)
        {
            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentNullException(nameof(path));
            }
            string id = GenerateID();
            string target = PathOf(id);
            lock (sync)
            {
                PrepareDirectory();
                if (move)
                {
                    File.Move(path, target);
                }
                else
                {
                    File.Copy(path, target);
                }
            }
            return id;
        }

        /// <summary>Creates (or replaces) the info file of a cached file and returns it open for writing.</summary>
        public Stream AddInfoFile(string id)
        {
            string path = PathOf(id) + InfoFileExtension;
            lock (sync)
            {
                PrepareDirectory();
                return new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.Read);
            }
        }

        /// <summary>The info file of a cached file open for reading, or null when there is none.</summary>
        public Stream GetInfoFile(string id)
        {
            string path = PathOf(id) + InfoFileExtension;
            return File.Exists(path) ? new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete) : null;
        }

        /// <summary>
        /// The cached file open for reading; with <paramref name="deleteOnClose"/> the file is removed
        /// when the stream is closed (the content has then been handed on).
        /// </summary>
        public Stream GetFileStream(string id, bool deleteOnClose)
        {
            string path = ExistingPathOf(id);
            return new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete, 4096,
                deleteOnClose ? FileOptions.DeleteOnClose : FileOptions.None);
        }

        /// <summary>Removes the cached files (and info files) not written within the expiry time.</summary>
        public int RemoveExpired()
        {
            if (Expiry <= TimeSpan.Zero || !System.IO.Directory.Exists(Directory))
            {
                return 0;
            }
            DateTime limit = DateTime.UtcNow - Expiry;
            int removed = 0;
            foreach (string path in System.IO.Directory.GetFiles(Directory))
            {
                if (File.GetLastWriteTimeUtc(path) < limit && DeleteQuietly(path))
                {
                    removed++;
                }
            }
            return removed;
        }

        /// <summary>
        /// The path of the cached file <paramref name="id"/>. An id must be a plain file name: empty ids,
        /// ids with path or invalid name characters and "." / ".." are refused, so a handle sent by a
        /// client cannot reach outside the cache folder.
        /// </summary>
        public string PathOf(string id)
        {
            if (string.IsNullOrEmpty(id) || id == "." || id == ".."
                || id.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0
                || id.IndexOfAny(new[] { '/', '\\', ':' }) >= 0)
            {
                throw new ArgumentException("Invalid cache file id '" + id + "'.", nameof(id));
            }
            return Path.Combine(Directory, id);
        }

        private string ExistingPathOf(string id)
        {
            string path = PathOf(id);
            if (!File.Exists(path))
            {
                throw new FileNotFoundException("The cache file '" + id + "' does not exist (any more).", id);
            }
            return path;
        }

        private void PrepareDirectory()
        {
            System.IO.Directory.CreateDirectory(Directory);
            RemoveExpired();
        }

        private static void Write(Stream file, byte[] data)
        {
            if (data != null && data.Length > 0)
            {
                file.Write(data, 0, data.Length);
            }
        }

        private static bool DeleteQuietly(string path)
        {
            try
            {
                if (!File.Exists(path))
                {
                    return false;
                }
                File.Delete(path);
                return true;
            }
            catch (IOException)
            {
                // still open (a download in progress): it is removed by a later pass
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }
    }
}
