using System;
using System.IO;

namespace wpcommon
{
    // Added: members of ConfigurationFileManager that part 017 uses and the first commit lacks.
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
