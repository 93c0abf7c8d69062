using System.Configuration;

namespace Nornenia.Config
{
    public abstract partial class NorneniaConfigSectionBase
    {
        /// <summary>
        /// The configuration the section was read from (e.g. for its <c>FilePath</c> in error
        /// messages); null when it was not read from a file. Stands in for
        /// <c>ConfigurationElement.CurrentConfiguration</c>, which Mono 6.8 lacks: under Mono a method
        /// that names the missing property cannot be compiled at all (MissingMethodException on the
        /// call), so sections name this one instead.
        /// </summary>
        public new System.Configuration.Configuration CurrentConfiguration
        {
            get { return ConfigurationInfo.GetConfiguration(this); }
        }
    }
}
