using System;
using System.IO;

namespace wpcommon
{
    public partial class ConfigurationFileManager
    {
        private static StringConfigItem _pluginPath = new StringConfigItem("PluginPath", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "plugins"));

        /// <summary>
        /// Folder whose subfolders hold the workplace plug-in assemblies (setting "PluginPath";
        /// by default the "plugins" folder beside the application).
        /// </summary>
        public static string PluginPath
        {
            get { return _pluginPath.Value; }
        }
    }
}
