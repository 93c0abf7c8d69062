/*
 * Describes one named entry of a configuration collection whose rules are an ordered list of
 * content filter elements, each read from the "contentFilter" child collection.
 */
using System.Configuration;
using Nornenia.Config;
using Nornenia.Filtering.Config;

namespace inPoint.Fulltext.Config
{
    /// <summary>A named content filter of the fulltext section: its ordered rules.</summary>
    public class NamedContentFilter : ConfigurationElementForCollection
    {
        [ConfigurationProperty("name", IsRequired = true)]
        public string Name
        {
            get { return (string)this["name"]; }
            set { this["name"] = value; }
        }

        [ConfigurationProperty("contentFilter", IsDefaultCollection = false, IsRequired = false)]
        [ConfigurationCollection(typeof(ConfigurationElementCollection<ContentFilterElement>))]
        public ConfigurationElementCollection<ContentFilterElement> ContentFilter
        {
            get { return (ConfigurationElementCollection<ContentFilterElement>)this["contentFilter"]; }
            set { this["contentFilter"] = value; }
        }

        /// <summary>
        /// The key is the required name alone, so the enclosing collection tells entries apart only
        /// by name and the rule list plays no part in it.
        /// </summary>
        public override object GetElementKey()
        {
            return Name;
        }
    }
}
