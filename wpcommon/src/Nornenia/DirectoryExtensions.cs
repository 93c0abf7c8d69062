/*
 * Builds paths under a directory or the system temp folder, empties a directory, and renames a
 * file in place. GetSubdirectory joins the segments one after another with Path.Combine and only
 * returns a DirectoryInfo, so nothing is created on disk. Clear walks the tree depth-first through
 * DeleteFilesAndDirs and then recreates the root, so the directory exists and is empty afterwards.
 */
using System;
using System.IO;

namespace Nornenia
{
    public static class DirectoryExtensions
    {
        public static DirectoryInfo GetSubdirectory(this DirectoryInfo dir, params string[] subDirectory)
        {
            return GetSubdirectory(dir.FullName, subDirectory);
        }

        public static string GetFilePath(this DirectoryInfo dir, string filename)
        {
            return Path.Combine(dir.FullName, filename);
        }

        /// <summary>
        /// Each segment is appended in order, e.g. "C:\a" with "b", "c" gives "C:\a\b\c". With no
        /// segments the path is returned unchanged, and a rooted segment replaces everything before
        /// it.
        /// </summary>
        public static DirectoryInfo GetSubdirectory(string path, params string[] subDirectory)
        {
            foreach (var sub in subDirectory)
            {
                path = Path.Combine(path, sub);
            }
            return new DirectoryInfo(path);
        }

        public static DirectoryInfo GetTempPath(params string[] subDirectory)
        {
            return GetSubdirectory(Path.GetTempPath(), subDirectory);
        }

        public static void Clear(this DirectoryInfo dir)
        {
            if (dir.Exists)
            {
                DeleteFilesAndDirs(dir);
            }

            // Runs whether or not the directory existed, so a missing directory is simply created.
            dir.Create();
        }

        /// <summary>
        /// Files go first, then each subdirectory is emptied recursively, and only then is the
        /// now-empty directory removed, because a non-recursive Delete fails on a non-empty
        /// directory.
        /// </summary>
        private static void DeleteFilesAndDirs(DirectoryInfo di)
        {
            FileInfo[] files = di.GetFiles();
            DirectoryInfo[] dirs = di.GetDirectories();

            foreach (FileInfo file in files)
            {
                try
                {
                    file.Delete();
                }
                catch (System.Exception)
                {
                    throw;
                }                
            }

            foreach (DirectoryInfo dir in dirs)
            {
                DeleteFilesAndDirs(dir);
            }

            di.Delete();
        }

        public static void RenameFile(this FileInfo fi, string newName)
        {
            if (Path.IsPathRooted(newName))
                throw new Exception("'newName' paramater cannot be a rooted path. Only rename!");

            // The name is joined to the file's current folder, so renaming "C:\x\a.txt" to "b.txt"
            // gives "C:\x\b.txt".
            fi.MoveTo(Path.Combine(fi.Directory.FullName, newName));
        }
    }
}
