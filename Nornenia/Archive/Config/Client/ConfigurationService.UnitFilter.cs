using System;
using System.Linq;

namespace Nornenia.Archive.Config.Client
{
    // Used by NorneniaWCF.GetDefaultInfo.
    public partial class ConfigurationService
    {
        /// <summary>The units of the archive that pass the filter (null: all units).</summary>
        public Archive.Unit[] GetArchiveUnits(short archiveId, Func<Archive.Unit, bool> filter)
        {
            Archive.Unit[] units = GetUnits(archiveId);
            return filter == null ? units : units.Where(filter).ToArray();
        }
    }
}
