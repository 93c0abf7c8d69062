/*
 * Holds one audit entry from configuration: a required source, action and enabled flag, plus a key
 * the element assigns itself while being read, so entries need no key attribute.
 */
using System;
using System.ComponentModel.Design;
using System.Configuration;

namespace Nornenia.API
{
    [Serializable()]
    public class AuditConfigurationElement : ConfigurationElement
    {
        public AuditConfigurationElement() : base()
        {
        }

        /// <summary>
        /// Key has no ConfigurationProperty attribute; it exists only after DeserializeElement has
        /// added it at run time.
        /// </summary>
        public string Key
        {
            get { return (string)this["key"]; }
            set { this["key"] = value; }
        }

        [ConfigurationProperty("source", IsRequired = true)]
        public string Source
        {
            get { return (string)this["source"]; }
            set { this["source"] = value; }
        }

        [ConfigurationProperty("action", IsRequired = true)]
        public string Action
        {
            get { return (string)this["action"]; }
            set { this["action"] = value; }
        }

        [ConfigurationProperty("enabled", IsRequired = true)]
        public bool Enabled
        {
            get { return (bool)this["enabled"]; }
            set { this["enabled"] = value; }
        }

        protected override void DeserializeElement(System.Xml.XmlReader reader, bool serializeCollectionKey)
        {
            // Each element gets a fresh GUID as key before its attributes are read, so entries
            // with the same source and action still get distinct keys.
            this.Properties.Add(new ConfigurationProperty("key", typeof(string), Guid.NewGuid().ToString()));
            this["key"] = System.Guid.NewGuid().ToString();
            base.DeserializeElement(reader, serializeCollectionKey);
        }
    }
}
