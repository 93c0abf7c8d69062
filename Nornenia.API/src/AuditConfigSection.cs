/*
 * Exposes a configuration section whose audit entries sit directly inside it as one unnamed
 * default collection, returned by AuditConfigElements.
 */
using System;
using System.ComponentModel.Design;
using System.Configuration;

namespace Nornenia.API
{
    [Serializable()]
    public class AuditConfigSection : ConfigurationSection
    {
        public AuditConfigSection() : base()
        {
        }

        [ConfigurationProperty("", IsDefaultCollection = true, IsRequired = true)]
        public AuditConfigurationElementCollection AuditConfigElements
        {
            // The empty name matches the default-collection property declared above.
            get { return (AuditConfigurationElementCollection)this[""]; }
        }
    }
}
