/*
 * Holds the audit entries as auditConfigs child elements, each keyed by its generated GUID.
 * Callers find an entry by source and action, and IsAuditConfigEnabled reports its Enabled flag.
 */
using System;
using System.ComponentModel.Design;
using System.Configuration;

namespace Nornenia.API
{
    [Serializable()]
    [ConfigurationCollection(typeof(AuditConfigurationElement))]
    public class AuditConfigurationElementCollection : ConfigurationElementCollection
    {
        public AuditConfigurationElementCollection() : base()
        {
        }

        protected override string ElementName
        {
            get { return "auditConfigs"; }
        }

        public override ConfigurationElementCollectionType CollectionType
        {
            // BasicMap writes entries as plain child elements, without add, remove or clear tags.
            get { return ConfigurationElementCollectionType.BasicMap; }
        }

        protected override ConfigurationElement CreateNewElement()
        {
            return new AuditConfigurationElement();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            return ((AuditConfigurationElement)element).Key;
        }

        public AuditConfigurationElement GetElementBySourceAndAction(string source, string action)
        {
            // Returns the first match in document order, so a later duplicate source and action
            // pair is never reached; string comparison is ordinal and case-sensitive.
            foreach (AuditConfigurationElement entry in this)
            {
                if ((entry.Source == source) && (entry.Action == action))
                {
                    return entry;
                }
            }

            return null;
        }

        public bool IsAuditConfigEnabled(string source, string action)
        {
            // A pair with no entry counts as disabled.
            bool isEnabled = false;
            AuditConfigurationElement element = GetElementBySourceAndAction(source, action);
            if (element != null)
            {
                isEnabled = element.Enabled;
            }
            return isEnabled;
        }

    }
}
