using System.Collections.Generic;
using Nornenia.API;

namespace Nornenia.Archive
{
    /// <summary>
    /// The archive's recycle bin: documents deleted logically (DeleteLogical) and not yet restored.
    /// </summary>
    public partial interface INorneniaArchive
    {
        /// <summary>The recycle-bin entries of the archive that the session's user deleted.</summary>
        IList<RecycleBinEntry> ListRecycleBinSelf(short archiveId);

        /// <summary>All recycle-bin entries of the archive, whoever deleted them.</summary>
        IList<RecycleBinEntry> ListRecycleBinAll(short archiveId);
    }
}
