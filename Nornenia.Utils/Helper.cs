using System;
using System.IO;
using Nornenia.Archive;

namespace Nornenia.Utils
{
    public static partial class Helper
    {
        /// <summary>
        /// The MD5 of the whole stream, read from its start. The stream is put back at the position it
        /// had, so it can be handed on as the file whose checksum this is.
        /// </summary>
        public static Md5Value CreateMD5(Stream stream)
        {
            if (stream == null)
            {
                throw new ArgumentNullException(nameof(stream));
            }
            long position = stream.Position;
            stream.Position = 0;
            try
            {
                return Md5Value.CreateMD5(stream, false);
            }
            finally
            {
                stream.Position = position;
            }
        }
    }
}
