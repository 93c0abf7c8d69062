// Stand-in for the archive server (stubs/ArchiveServer): an extension (rendition) of a content.
using Nornenia.Archive;

namespace Nornenia.ArchiveServer.Stub
{
    public partial class StubExtension : IExtension
    {
        private readonly StubFileInfo file = new StubFileInfo();

        public ExtensionType ExType { get; set; }

        public INorneniaFileInfo File
        {
            get { return file; }
        }

        internal StubFileInfo StubFile
        {
            get { return file; }
        }
    }
}
