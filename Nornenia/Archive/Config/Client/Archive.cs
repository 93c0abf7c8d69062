using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Nornenia.Archive.Config.Client
{
    /// <summary>
    /// One archive (database schema) of the archive server configuration, owned by a tenant and
    /// holding archive units.
    /// </summary>
    [Serializable]
    public partial class Archive
    {
        [XmlAttribute]
        public short Id { get; set; }

        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public int TenantId { get; set; }

        [XmlAttribute]
        public string DBSchema { get; set; }

        [XmlElement("Unit")]
        public List<Unit> Units { get; set; } = new List<Unit>();

        /// <summary>
        /// An archive unit (a set of document tables) inside an archive.
        /// </summary>
        [Serializable]
        public partial class Unit
        {
            [XmlAttribute]
            public short Id { get; set; }

            [XmlAttribute]
            public string Name { get; set; }
        }
    }
}
