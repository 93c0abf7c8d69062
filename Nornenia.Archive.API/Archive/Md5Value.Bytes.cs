using System.IO;

namespace Nornenia.Archive
{
    public partial class Md5Value
    {
        /// <summary>The MD5 value of data held in memory (NorneniaWCF file cache: CreateFileHandle).</summary>
        public static Md5Value CreateMD5(byte[] data)
        {
            using (var stream = new MemoryStream(data ?? new byte[0], false))
            {
                return CreateMD5(stream);
            }
        }
    }
}
