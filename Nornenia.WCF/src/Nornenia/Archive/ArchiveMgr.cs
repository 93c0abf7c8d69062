using System.Linq;

namespace Nornenia.Archive
{
    /// <summary>The archives a session user can use (admin API: file fields of repositories).</summary>
    public partial class ArchiveMgr
    {
        private readonly INorneniaArchive _archive;

        public ArchiveMgr(Nornenia.WCF.SessionUserInfo user)
        {
            _archive = Nornenia.WCF.NorneniaWCF.GetNorneniaArchive(user.User, null);
        }

        /// <summary>The archive with the id, or null.</summary>
        public ArchiveMgrArchive GetArchive(short archiveId)
        {
            var info = _archive.ListArchives(true).Where(a => a.Id == archiveId).Select(a => (ArchiveInfo?)a).FirstOrDefault();
            return info == null ? null : new ArchiveMgrArchive(info.Value);
        }
    }

    /// <summary>An archive of <see cref="ArchiveMgr"/>.</summary>
    public partial class ArchiveMgrArchive
    {
        private readonly ArchiveInfo _info;

        public ArchiveMgrArchive(ArchiveInfo info)
        {
            _info = info;
        }

        /// <summary>The unit with the id, or null. The archive does not tell a unit's file format, so FileFormat is null.</summary>
        public ArchiveMgrUnit FindUnit(short unitId)
        {
            var unit = _info.Units.Where(u => u.Id == unitId).Select(u => (ArchiveInfo.UnitInfo?)u).FirstOrDefault();
            return unit == null ? null : new ArchiveMgrUnit { Id = unit.Value.Id, Name = unit.Value.Name };
        }
    }

    /// <summary>An archive unit of <see cref="ArchiveMgr"/>.</summary>
    public partial class ArchiveMgrUnit
    {
        public short Id { get; set; }
        public string Name { get; set; }
        public string FileFormat { get; set; }
    }
}
