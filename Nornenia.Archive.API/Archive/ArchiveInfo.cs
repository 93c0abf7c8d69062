using System;
using System.Collections.Generic;
using Nornenia;

namespace Nornenia.Archive
{
    /// <summary>
    /// An archive as listed by INorneniaArchive.ListArchives, with its archive units. A value type:
    /// callers look archives up with FirstOrDefault and treat Id 0 as "not found".
    /// </summary>
    [Serializable]
    public partial struct ArchiveInfo
    {
        public ArchiveInfo(short id, string name, int tenantId, IList<UnitInfo> units)
        {
            Id = id;
            Name = name;
            TenantId = tenantId;
            Units = units ?? new List<UnitInfo>();
        }

        public short Id { get; set; }

        public string Name { get; set; }

        public int TenantId { get; set; }

        public IList<UnitInfo> Units { get; set; }

        /// <summary>State of the archive; Standard for a usable archive.</summary>
        public ComponentStatus Status { get; set; }

        /// <summary>One archive unit of an archive; Id 0 means "not found".</summary>
        [Serializable]
        public partial struct UnitInfo
        {
            public UnitInfo(short id, string name)
            {
                Id = id;
                Name = name;
            }

            public short Id { get; set; }

            /// <summary>Same as Id.</summary>
            public short UnitId
            {
                get { return Id; }
            }

            public string Name { get; set; }

            /// <summary>State of the unit; Standard for a usable unit.</summary>
            public ComponentStatus Status { get; set; }

            public override string ToString()
            {
                return string.Format("{0} ({1})", Name, Id);
            }
        }

        public override string ToString()
        {
            return string.Format("{0} ({1})", Name, Id);
        }
    }
}
