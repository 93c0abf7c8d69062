using System;
using System.Collections.Generic;
using System.IO;

namespace Nornenia.Unify.Common.TempFileManagers
{
    /// <summary>
    /// Process-wide temporary files (doc-template work files, parser input). Each file is created
    /// empty with a unique name in one folder below the system temp folder and deleted when the
    /// process ends, unless the caller asks to keep it.
    /// </summary>
    public sealed partial class GlobalTempFileManager
    {
        private static readonly Lazy<GlobalTempFileManager> instance = new Lazy<GlobalTempFileManager>(() => new GlobalTempFileManager());
        private readonly object sync = new object();
        private readonly List<string> files = new List<string>();

        private GlobalTempFileManager()
        {
            Folder = Path.Combine(Path.GetTempPath(), "Nornenia.Unify", "tmp");
            AppDomain.CurrentDomain.ProcessExit += (s, e) => DeleteAll();
        }

        public static GlobalTempFileManager Instance
        {
            get { return instance.Value; }
        }

        public string Folder { get; private set; }

        /// <summary>
        /// Creates an empty file and returns its path. The extension comes from
        /// <paramref name="extension"/> when given ("docx" or ".docx"), otherwise from
        /// <paramref name="nameHint"/> ("input.txt" gives ".txt"; a bare "txt" counts as the
        /// extension). With <paramref name="keepDays"/> above 0 the file outlives the process and
        /// files of this folder older than that many days are removed now.
        /// </summary>
        public string CreateFile(string nameHint, string extension = null, int keepDays = 0)
        {
            string ext = NormalizeExtension(string.IsNullOrEmpty(extension) ? ExtensionOf(nameHint) : extension);
            Directory.CreateDirectory(Folder);
            if (keepDays > 0)
            {
                RemoveOlderThan(TimeSpan.FromDays(keepDays));
            }
            string path = Path.Combine(Folder, Guid.NewGuid().ToString("N") + ext);
            using (new FileStream(path, FileMode.CreateNew, FileAccess.Write))
            {
            }
            if (keepDays <= 0)
            {
                lock (sync)
                {
                    files.Add(path);
                }
            }
            return path;
        }

        /// <summary>Deletes every file this manager created for the life of the process.</summary>
        public void DeleteAll()
        {
            string[] toDelete;
            lock (sync)
            {
                toDelete = files.ToArray();
                files.Clear();
            }
            foreach (string f in toDelete)
            {
                try
                {
                    if (File.Exists(f)) File.Delete(f);
                }
                catch (IOException)
                {
                    // still open somewhere; the temp folder keeps it
                }
                catch (UnauthorizedAccessException)
                {
                }
            }
        }

        private void RemoveOlderThan(TimeSpan age)
        {
            DateTime limit = DateTime.UtcNow - age;
            foreach (string f in Directory.GetFiles(Folder))
            {
                try
                {
                    if (File.GetLastWriteTimeUtc(f) < limit) File.Delete(f);
                }
                catch (IOException)
                {
                }
                catch (UnauthorizedAccessException)
                {
                }
            }
        }

        private static string ExtensionOf(string nameHint)
        {
            if (string.IsNullOrEmpty(nameHint)) return string.Empty;
            string ext = Path.GetExtension(nameHint);
            return string.IsNullOrEmpty(ext) ? nameHint : ext;
        }

        private static string NormalizeExtension(string ext)
        {
            if (string.IsNullOrEmpty(ext)) return string.Empty;
            foreach (char c in Path.GetInvalidFileNameChars())
            {
                ext = ext.Replace(c.ToString(), string.Empty);
            }
            return ext.StartsWith(".") ? ext : "." + ext;
        }
    }
}
