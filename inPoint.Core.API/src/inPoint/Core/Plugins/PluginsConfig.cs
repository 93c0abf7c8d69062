using System;
using System.Collections.Generic;
using System.Linq;

namespace inPoint.Core.Plugins
{
    /// <summary>
    /// Settings section "PluginsConfig": the folder the custom API plug-ins are loaded from and the
    /// plug-ins to leave disabled. A disabled entry is either a plug-in name (as exported, e.g. "query")
    /// or a class full name, optionally followed by ", AssemblyName".
    /// </summary>
    public partial class PluginsConfig
    {
        /// <summary>
        /// Folder with the plug-in assemblies; a relative path is taken from the program's folder.
        /// </summary>
        public string Path { get; set; } = "plugins";

        public List<string> DisabledPlugins { get; set; } = new List<string>();

        /// <summary>
        /// byName true: the entries that name a plug-in; false: the entries that name a class
        /// (they contain a '.'), split into class full name and assembly name.
        /// </summary>
        public IEnumerable<(string name, string fullname, string assembly)> GetDisabledPlugins(bool byName)
        {
            foreach (string entry in DisabledPlugins ?? Enumerable.Empty<string>())
            {
                if (string.IsNullOrWhiteSpace(entry))
                    continue;

                string value = entry.Trim();
                bool isClass = value.Contains(".");
                if (byName && !isClass)
                {
                    yield return (value, null, null);
                }
                else if (!byName && isClass)
                {
                    int comma = value.IndexOf(',');
                    if (comma < 0)
                        yield return (null, value, null);
                    else
                        yield return (null, value.Substring(0, comma).Trim(), value.Substring(comma + 1).Trim());
                }
            }
        }

        /// <summary>
        /// The plug-in folder as a full path (relative paths start at the program's folder).
        /// </summary>
        public string GetFullPath()
        {
            string path = string.IsNullOrWhiteSpace(Path) ? "plugins" : Path;
            if (System.IO.Path.IsPathRooted(path))
                return path;
            return System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path);
        }
    }
}
