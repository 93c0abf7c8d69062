/*
 * Maps one configured filter rule: its order number, whether a match includes or excludes, and its
 * nested conditions. Rules are told apart by Order alone.
 */
using System.Configuration;
using Nornenia.Config;

namespace Nornenia.Filtering.Config
{
    /// <summary>Configured rule: &lt;filter order="1" include="false"&gt;&lt;conditions&gt;...&lt;/conditions&gt;&lt;/filter&gt;.</summary>
    public class ContentFilterElement : ConfigurationElementForCollection
    {
        [ConfigurationProperty("order", IsRequired = true)]
        public int Order
        {
            get { return (int)this["order"]; }
            set { this["order"] = value; }
        }

        /// <summary>
        /// A rule without an include attribute counts as an including rule.
        /// </summary>
        [ConfigurationProperty("include", IsRequired = false, DefaultValue = true)]
        public bool Include
        {
            get { return (bool)this["include"]; }
            set { this["include"] = value; }
        }

        /// <summary>
        /// With IsDefaultCollection false, the conditions sit under a named conditions child
        /// element of the filter element, not directly inside it.
        /// </summary>
        [ConfigurationProperty("conditions", IsDefaultCollection = false, IsRequired = false)]
        [ConfigurationCollection(typeof(ConfigurationElementCollection<ContentFilterCondition>))]
        public ConfigurationElementCollection<ContentFilterCondition> FilterConditions
        {
            get { return (ConfigurationElementCollection<ContentFilterCondition>)this["conditions"]; }
            set { this["conditions"] = value; }
        }

        public override object GetElementKey()
        {
            // The boxed order number is the whole key, so two rules with the same order share one
            // key.
            return Order;
        }
    }
}
