using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Nornenia.API;
using Nornenia.Archive;
using Nornenia.Archive.API;
using workplace.AccessControlCommon;

namespace Nornenia.WCF
{
    /// <summary>Members of NorneniaWCF that the document retrieve and create operations use.</summary>
    public partial class NorneniaWCF
    {
        /// <summary>Archive settings of a retrieve: the raw mode of the options.</summary>
        private void DocumentRetrieveSetOptions(INorneniaArchive archive, RetrieveOptions options)
        {
            SetArchiveRawMode(archive, options);
        }

        /// <summary>Archive settings of a create: the raw mode of the options (retentions go with the document).</summary>
        private void DocumentCreateSetOptions(INorneniaArchive archive, ArchiveOptions options)
        {
            SetArchiveRawMode(archive, options);
        }

        /// <summary>The description with the ACL values the security check gave for the document.</summary>
        private static List<NameValue> FillIn_NorneniaAcl(List<NameValue> desc, int aclId, AclAssignmentType aclAssignmentType, bool isNew)
        {
            return SecurityPart(desc, aclId, aclAssignmentType, isNew);
        }

        /// <summary>Puts the bytes into the file cache under <paramref name="id"/> (with their MD5 info file); the handle of the cached file.</summary>
        private static NorneniaFileHandleServer SetTempFromVector(byte[] data, string id)
        {
            using (var stream = new MemoryStream(data ?? new byte[0], false))
            {
                _fileCache.AddFile(stream, id);
            }
            WriteCacheInfo(id, Md5Value.CreateMD5(data ?? new byte[0]));
            return NorneniaFileHandleServer.Create(id);
        }

        /// <summary>Copies an archived file into the file cache under <paramref name="id"/> (with its MD5 info file); the handle of the cached file.</summary>
        private static NorneniaFileHandleServer SetTempFromArchive(INorneniaArchive archive, INorneniaFileInfo fileInfo, string id)
        {
            using (FileOut file = archive.GetFile(fileInfo.Id))
            {
                _fileCache.AddFile(file.File, id);
                WriteCacheInfo(id, file.Md5);
            }
            NorneniaFileHandleServer handle = NorneniaFileHandleServer.Create(id);
            handle.ArchFile = fileInfo.Id;
            return handle;
        }

        /// <summary>The info file of a cached file holds its MD5 (as CheckCache writes it).</summary>
        private static void WriteCacheInfo(string id, Md5Value md5)
        {
            using (Stream info = _fileCache.AddInfoFile(id))
            {
                new BinaryFormatter().Serialize(info, md5);
            }
        }

        /// <summary>Names of the text data model of the archive.</summary>
        private static class TextDataModel
        {
            /// <summary>File name ending of the key data text of a document (its index.txt equivalent).</summary>
            public const string MDFnT = "index.txt";
        }
    }
}
