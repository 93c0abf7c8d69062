using System;
using System.Xml.Serialization;

namespace Nornenia.Plugins
{
    /// <summary>
    /// A registered plug-in as the loader exports and imports it: its id and the component ids
    /// that identify it across installations.
    /// </summary>
    [Serializable]
    public partial class Plugin
    {
        [XmlAttribute]
        public int ID { get; set; }

        [XmlAttribute]
        public string ComponentID { get; set; }

        [XmlAttribute]
        public string InternalID { get; set; }

        [XmlAttribute]
        public string Name { get; set; }
    }
}
