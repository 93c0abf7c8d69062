/*
 * Groups converter settings under a required name; FileToTextManager finds a group by this name,
 * ignoring case, and then picks one setting in it by file extension.
 */
using System.Configuration;
using Nornenia.Config;

namespace inPoint.Fulltext.Config
{
    /// <summary>A named converter: one converter setting per group of file types.</summary>
    public class NamedConverterSettings : ConfigurationElementForCollection
    {
        [ConfigurationProperty("name", IsRequired = true)]
        public string Name
        {
            get { return (string)this["name"]; }
            set { this["name"] = value; }
        }

        [ConfigurationProperty("converter", IsDefaultCollection = false, IsRequired = false)]
        [ConfigurationCollection(typeof(ConfigurationElementCollection<ConverterSetting>))]
        public ConfigurationElementCollection<ConverterSetting> Converter
        {
            get { return (ConfigurationElementCollection<ConverterSetting>)this["converter"]; }
            set { this["converter"] = value; }
        }

        /// <summary>
        /// The name alone is the key, so lookups in the enclosing collection are by name only.
        /// </summary>
        public override object GetElementKey()
        {
            return Name;
        }
    }
}
