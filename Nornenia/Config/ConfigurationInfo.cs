using System.Configuration;
using System.Reflection;

namespace Nornenia.Config
{
    /// <summary>
    /// Reads what .NET's System.Configuration exposes publicly but Mono 6.8 keeps internal:
    /// the configuration an element was read from (Mono has no public
    /// <c>ConfigurationElement.CurrentConfiguration</c>, only an internal <c>Configuration</c>) and the
    /// XML of a section whose type is an <see cref="IConfigurationSectionHandler"/> (Mono gives such a
    /// section as a <see cref="DefaultSection"/> whose <c>SectionInformation.GetRawXml()</c> is null;
    /// the XML is in the internal <c>ConfigurationElement.RawXml</c>).
    /// </summary>
    public static partial class ConfigurationInfo
    {
        private const BindingFlags Instance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        private static readonly PropertyInfo ConfigurationProperty =
            typeof(ConfigurationElement).GetProperty("CurrentConfiguration", Instance)
            ?? typeof(ConfigurationElement).GetProperty("Configuration", Instance, null, typeof(System.Configuration.Configuration), new System.Type[0], null);

        private static readonly PropertyInfo RawXmlProperty =
            typeof(ConfigurationElement).GetProperty("RawXml", Instance, null, typeof(string), new System.Type[0], null);

        /// <summary>The configuration the element was read from; null when it was not read from one.</summary>
        public static System.Configuration.Configuration GetConfiguration(ConfigurationElement element)
        {
            return element == null || ConfigurationProperty == null ? null : (System.Configuration.Configuration)ConfigurationProperty.GetValue(element);
        }

        /// <summary>
        /// The section's XML as written in the file (<c>SectionInformation.GetRawXml()</c>, under Mono
        /// the element's internal raw XML when that is null); null when the file holds none.
        /// </summary>
        public static string GetRawXml(ConfigurationSection section)
        {
            if (section == null)
            {
                return null;
            }
            string rawXml = section.SectionInformation.GetRawXml();
            if (rawXml == null && RawXmlProperty != null)
            {
                rawXml = (string)RawXmlProperty.GetValue(section);
            }
            return rawXml;
        }
    }
}
