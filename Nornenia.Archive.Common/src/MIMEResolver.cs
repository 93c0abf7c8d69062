/*
 * Maps file extensions to MIME types by passing them to MimeTypeMapping; the FileInfo overload
 * passes FileInfo.Extension, which keeps the leading dot, for example ".pdf".
 */
using System.IO;
using Nornenia.MimeTypes;
using log4net;

namespace Nornenia.Archive.Common
{
    public class MIMEResolver
    {
        private static readonly ILog Logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public static string GetMimeType(FileInfo fi)
        {
            return MimeTypeMapping.MimeTypeForExtension(fi.Extension);
        }

        public static string GetMimeType(string extension)
        {
            return MimeTypeMapping.MimeTypeForExtension(extension);
        }
    }
}
