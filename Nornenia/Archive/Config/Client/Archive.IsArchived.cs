using System;

namespace Nornenia.Archive.Config.Client
{
    // NorneniaWCF.GetDefaultInfo skips the units of archived archives.
    public partial class Archive
    {
        /// <summary>True for an archive that is closed (archived): it takes no new documents.</summary>
        public bool IsArchived { get; set; }
    }
}
