/*
 * Reads one registry string value. It splits the path into key path and value name, opens the base
 * key of the given hive and view, and returns the value's text; on any failure it returns the
 * default.
 */
using System;
using Microsoft.Extensions.Logging;

namespace inPoint.Registry
{
    public partial class RegistryUtil : IRegistryUtil
    {
        public string GetStringValue(ILogger logger, string valuePath, string defaultValue, RegistryHive hive, RegistryView view)
        {
            if (string.IsNullOrEmpty(valuePath))
                return defaultValue;

            string path = valuePath;
            // A leading root name ("HKEY_LOCAL_MACHINE\") is the hive already given.
            if (path.StartsWith("HKEY_", StringComparison.OrdinalIgnoreCase))
            {
                // Example: "HKEY_LOCAL_MACHINE\Software\X\Name" becomes "Software\X\Name".
                int rootEnd = path.IndexOf('\\');
                path = rootEnd < 0 ? string.Empty : path.Substring(rootEnd + 1);
            }

            // Example: "Software\X\Name" gives key "Software\X" and value "Name". With no
            // backslash, the whole path is a value name on the hive's root key.
            int lastSeparator = path.LastIndexOf('\\');
            string keyPath = lastSeparator < 0 ? string.Empty : path.Substring(0, lastSeparator);
            string valueName = lastSeparator < 0 ? path : path.Substring(lastSeparator + 1);

            try
            {
                using (var baseKey = Microsoft.Win32.RegistryKey.OpenBaseKey((Microsoft.Win32.RegistryHive)hive, (Microsoft.Win32.RegistryView)view))
                using (var key = keyPath.Length == 0 ? null : baseKey.OpenSubKey(keyPath, false))
                {
                    object value = (key ?? baseKey).GetValue(valueName);
                    // A non-string value is turned into text by Convert.ToString.
                    return value == null ? defaultValue : Convert.ToString(value);
                }
            }
            catch (Exception ex)
            {
                logger?.LogWarning(ex, "Registry value {ValuePath} could not be read", valuePath);
                return defaultValue;
            }
        }
    }
}
