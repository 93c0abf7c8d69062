using System;
using System.Xml.Serialization;
using Nornenia.DB;

namespace Nornenia.Archive.Config.Client
{
    /// <summary>
    /// The archive's database and hybrid-store settings, and the unit's storage settings, as RepositoryDB
    /// (loader import of archives and archive units) sets them.
    /// </summary>
    public partial class Archive
    {
        [XmlAttribute]
        public string DBConnectionString { get; set; }

        /// <summary>The database password in plain text (the loader decrypts it before it sets it).</summary>
        [XmlAttribute]
        public string DBPassWord { get; set; }

        [XmlAttribute]
        public DatabaseType DBType { get; set; }

        [XmlAttribute]
        public Guid HybridStoreTenant { get; set; }

        [XmlAttribute]
        public string HybridStoreUrl { get; set; }

        public partial class Unit
        {
            /// <summary>Storage (HSM) scheme of the unit's contents; 0: none given.</summary>
            [XmlAttribute]
            public int HsmSchemeContent { get; set; }

            /// <summary>Storage (HSM) scheme of the unit's extensions; 0: none given.</summary>
            [XmlAttribute]
            public int HsmSchemeExtension { get; set; }

            /// <summary>Storage (HSM) scheme of temporary files; -1: none.</summary>
            [XmlAttribute]
            public int HsmSchemeTemporary { get; set; } = -1;

            [XmlAttribute]
            public Nornenia.Archive.NorneniaConfigSection.Archive.StorageType FileStorageType { get; set; }

            [XmlAttribute]
            public Nornenia.ComponentStatus Status { get; set; } = Nornenia.ComponentStatus.Active;
        }
    }
}
