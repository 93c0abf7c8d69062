using System.IO;

namespace Nornenia.Archive
{
    /// <summary>
    /// The file of a content or extension: either a file already stored on the server (Id) or a client
    /// file that is sent with the next store or change call (ClientFile).
    /// </summary>
    public partial interface INorneniaFileInfo
    {
        long Size { get; }
        FileID Id { get; }
        string Name { get; }
        Md5Value ClientMd5 { get; }
        Stream ClientFile { get; }
        bool Changed { get; }
        void SetClientFile(Stream file, string name, long size, Md5Value md5);
        void ChangeClientFile(Stream file, long size, Md5Value md5);
        void ChangeClientFileName(string name);
        void SetServerFile(long id);
        void SetServerFile(object other);
    }
}
