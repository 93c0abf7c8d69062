using System;
using System.IO;
using System.Reflection;

namespace inPoint.Core.Common
{
    public static partial class Utils
    {
        /// <summary>Folder of the program's assembly (settings files such as hostsettings.json sit there).</summary>
        public static string AssemblyDirectory
        {
            get
            {
                Assembly assembly = Assembly.GetEntryAssembly() ?? typeof(Utils).Assembly;
                string location = new Uri(assembly.CodeBase).LocalPath;
                return Path.GetDirectoryName(location);
            }
        }
    }
}
