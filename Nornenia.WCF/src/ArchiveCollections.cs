using System.Collections.Generic;
using Nornenia.Archive;

namespace Nornenia.WCF
{
    /// <summary>A file store to check: the element of the collection GetSynchronizeChecksumArchiveList gets.</summary>
    public partial interface INorneniaCollectionItem
    {
        string FileStoreName { get; }
    }

    /// <summary>The file stores whose archives the checksum synchronisation walks.</summary>
    public partial interface INorneniaCollection : IEnumerable<INorneniaCollectionItem>
    {
    }

    /// <summary>A list of file stores.</summary>
    public partial class NorneniaCollection : List<INorneniaCollectionItem>, INorneniaCollection
    {
    }

    /// <summary>One file store by name.</summary>
    public partial class NorneniaCollectionItem : INorneniaCollectionItem
    {
        public NorneniaCollectionItem(string fileStoreName)
        {
            FileStoreName = fileStoreName;
        }

        public string FileStoreName { get; }
    }

    /// <summary>Archives, each once (GetSynchronizeChecksumArchiveList keeps one per archive path).</summary>
    public partial interface INorneniaArchiveCollection : IEnumerable<NorneniaArchive>
    {
        void Add(NorneniaArchive archive);

        int Count { get; }
    }

    public partial class NorneniaArchiveCollection : List<NorneniaArchive>, INorneniaArchiveCollection
    {
    }
}
