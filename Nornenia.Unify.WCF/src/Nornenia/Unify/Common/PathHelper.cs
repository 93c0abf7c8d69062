using System.IO;
using System.Text;

namespace Nornenia.Unify.Common
{
    /// <summary>
    /// File name helper of the document templates (DocTemplates Service: the name of a created document).
    /// Internal to this project: other projects import Nornenia.Unify.Common together with Nornenia.Utils and name
    /// Nornenia.Utils.PathHelper unqualified (here the global alias PathHelper = Nornenia.Utils.PathHelper
    /// keeps that name for the Utils helper).
    /// </summary>
    internal static class PathHelper
    {
        /// <summary>
        /// A file name made from <paramref name="name"/>: each character a file name must not hold replaced
        /// by <paramref name="replacement"/> (null or empty: removed), blanks and trailing dots trimmed, and
        /// cut to <paramref name="maxLength"/> characters (0 or less: no limit) by shortening the part before
        /// the extension, so the extension is kept. Null stays null.
        /// </summary>
        public static string CreateValidFileName(string name, int maxLength, string replacement)
        {
            if (name == null)
            {
                return null;
            }
            var cleaned = new StringBuilder(name.Length);
            foreach (char c in name)
            {
                if (System.Array.IndexOf(Nornenia.Utils.PathHelper.InvalidNameChars, c) < 0)
                    cleaned.Append(c);
                else if (!string.IsNullOrEmpty(replacement))
                    cleaned.Append(replacement);
            }
            string result = cleaned.ToString().Trim().TrimEnd('.');
            if (maxLength > 0 && result.Length > maxLength)
            {
                string extension = Path.GetExtension(result);
                if (extension.Length >= maxLength)
                {
                    extension = string.Empty;
                }
                string baseName = result.Substring(0, result.Length - extension.Length);
                baseName = baseName.Substring(0, maxLength - extension.Length).Trim().TrimEnd('.');
                result = baseName + extension;
            }
            return result;
        }
    }
}
