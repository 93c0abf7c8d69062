/*
 * Maps one condition element of the filtering configuration onto typed properties through the
 * configuration system's property bag. Each getter and setter must use the same key as its
 * ConfigurationProperty attribute, or it reads a different entry. The collection key combines all
 * five values, so conditions differing in any attribute coexist.
 */
using System.Configuration;
using Nornenia.Config;

namespace Nornenia.Filtering.Config
{
    /// <summary>Configured condition: &lt;condition name="..." not="false" operator="Equal" valueType="String" value="..."/&gt;.</summary>
    public class ContentFilterCondition : ConfigurationElementForCollection
    {
        [ConfigurationProperty("name", IsRequired = true)]
        public string Name
        {
            get { return (string)this["name"]; }
            set { this["name"] = value; }
        }

        /// <summary>
        /// An omitted not attribute reads as false, so the condition is used as written.
        /// </summary>
        [ConfigurationProperty("not", IsRequired = false, DefaultValue = false)]
        public bool Not
        {
            get { return (bool)this["not"]; }
            set { this["not"] = value; }
        }

        [ConfigurationProperty("operator", IsRequired = false, DefaultValue = FilterOperator.Equal)]
        public FilterOperator Operator
        {
            get { return (FilterOperator)this["operator"]; }
            set { this["operator"] = value; }
        }

        [ConfigurationProperty("valueType", IsRequired = false, DefaultValue = FilterValueType.String)]
        public FilterValueType ValueType
        {
            get { return (FilterValueType)this["valueType"]; }
            set { this["valueType"] = value; }
        }

        [ConfigurationProperty("value", IsRequired = false, DefaultValue = "")]
        public string Value
        {
            get { return (string)this["value"]; }
            set { this["value"] = value; }
        }

        public override object GetElementKey()
        {
            // For name="Status", operator Equal, valueType String and value "Open", with not left
            // out, the key is "Status|False|Equal|String|Open", since bool prints as False or
            // True.
            return Name + "|" + Not + "|" + Operator + "|" + ValueType + "|" + Value;
        }
    }
}
