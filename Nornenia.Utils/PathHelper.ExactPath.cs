using System.IO;

namespace Nornenia.Utils
{
    public static partial class PathHelper
    {
        /// <summary>
        /// The full path of an existing file or folder as the file system spells it (each part's
        /// case taken from the directory listing); parts that do not exist are kept as given.
        /// </summary>
        public static string GetExactPathName(string path)
        {
            string full = Path.GetFullPath(path);
            string root = Path.GetPathRoot(full);
            string result = root;
            string[] parts = full.Substring(root.Length).Split(new[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar }, System.StringSplitOptions.RemoveEmptyEntries);
            foreach (string part in parts)
            {
                string exact = part;
                if (Directory.Exists(result))
                {
                    foreach (string entry in Directory.EnumerateFileSystemEntries(result))
                    {
                        string name = Path.GetFileName(entry);
                        if (string.Equals(name, part, System.StringComparison.Ordinal))
                        {
                            exact = name;
                            break;
                        }
                        if (string.Equals(name, part, System.StringComparison.OrdinalIgnoreCase))
                        {
                            exact = name;
                        }
                    }
                }
                result = Path.Combine(result, exact);
            }
            return result;
        }

        /// <summary>
        /// dir combined with name, the name shortened (keeping its end) so the whole path stays
        /// within maxLength characters where possible.
        /// </summary>
        public static string BuildPath(string dir, string name, int maxLength)
        {
            string path = Path.Combine(dir, name);
            int over = path.Length - maxLength;
            if (over > 0 && name.Length > over + 1)
            {
                path = Path.Combine(dir, name.Substring(over));
            }
            return path;
        }
    }
}
