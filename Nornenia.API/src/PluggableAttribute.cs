using System;

namespace Nornenia.API
{
    /// <summary>
    /// This class is obsolete - it was used for plugging in modules via Point.Framework.4.20.
    /// It needs to stay in the main framework - otherwise 4.20-modules would miss the main class.
    /// </summary>
    [Obsolete("Not required anymore - has to stay in here, because 4.20-plugins need it.")]
    public class PluggableAttribute : Attribute
    {
        /// <summary>
        /// Public fields kept so modules that read them still bind.
        /// </summary>
        public string PluginName;
        public string PluginDescription;
        public PluggableAttribute(string Name, string Description)
        {
            PluginName = Name;
            PluginDescription = Description;
        }
    }
}
