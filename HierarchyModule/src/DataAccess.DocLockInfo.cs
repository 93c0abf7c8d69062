using Nornenia.Archive;

namespace HierarchyModule
{
    public partial class DataAccess
    {
        public partial class DocLockInfo
        {
            /// <summary>
            /// The archive unit the locked document lies in (taken from its EID); units are the same when
            /// their ids are, so this matches the unit entries of the archive.
            /// </summary>
            public ArchiveInfo.UnitInfo Unit
            {
                get { return new ArchiveInfo.UnitInfo(eid == null ? (short)0 : eid.ArchiveUnit, null); }
            }
        }
    }
}
