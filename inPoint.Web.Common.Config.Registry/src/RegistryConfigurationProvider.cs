/*
 * Reads a tree of registry values under HKEY_LOCAL_MACHINE into a flat configuration dictionary.
 * The constructor opens the base key in the requested view and then the prefix subkey. A recursive
 * walk turns each subkey path into colon-separated segments under the section name, ending with
 * the value name. All data is read once, during construction, and the entries can also be
 * enumerated or added to by hand.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using Microsoft.Extensions.Configuration;
using Microsoft.Win32;

namespace inPoint.Web.Common.Config.Registry
{
    public class RegistryConfigurationProvider : ConfigurationProvider, IEnumerable<KeyValuePair<string, string>>
    {
        public RegistryConfigurationProvider(string prefix = @"Software\Example Vendor", string sectionName = null, RegistryConfigurationView registryView = RegistryConfigurationView.Default)
        {
            if (prefix == null)
            {
                throw new ArgumentNullException(nameof(prefix));
            }

            // Without a section name, the last prefix segment is used; for example, prefix
            // Software\A\B gives section B.
            if (string.IsNullOrEmpty(sectionName))
            {
                sectionName = prefix.Split('\\').Last();
            }


            try
            {
                using (var rootKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, ToRegistryView(registryView)))
                {
                    using (var registryKey = rootKey.OpenSubKey(prefix))
                    {
                        add(registryKey, sectionName);
                    }
                }
            }
            catch (Exception ex) when (ex is UnauthorizedAccessException || ex is SecurityException || ex is IOException)
            {
                throw;
            }
        }

        private static RegistryView ToRegistryView(RegistryConfigurationView registryView)
        {
            switch (registryView)
            {
                case RegistryConfigurationView.Registry32:
                    return RegistryView.Registry32;
                case RegistryConfigurationView.Registry64:
                    return RegistryView.Registry64;
                default:
                    return RegistryView.Default;
            }
        }

        private void add(RegistryKey registryKey, string baseKeyName)
        {
            // A missing prefix key opens as null, so the provider ends up empty rather than
            // failing.
            if (registryKey == null)
            {
                return;
            }

            foreach(var childKeyName in registryKey.GetSubKeyNames())
            {
                string normalizedChildKeyName = normalizeKeyName(childKeyName);
                using (var childKey = registryKey.OpenSubKey(childKeyName))
                {
                    // For example, value Port in subkey Web, then Http, under section B becomes
                    // key B:Web:Http:Port.
                    add(childKey, baseKeyName + ":" + normalizedChildKeyName);
                }
            }

            foreach (var valueName in registryKey.GetValueNames())
            {
                var value = registryKey.GetValue(valueName)?.ToString();
                // Empty or whitespace-only values are dropped, so they don't override earlier
                // sources. Numeric values come out as decimal text.
                if(!string.IsNullOrWhiteSpace(value))
                {
                    // Data compares keys without regard to case, so two names that differ only in
                    // case make Add throw.
                    Data.Add(baseKeyName + ":" + valueName, value);
                }
            }
        }

        public void Add(string key, string value)
        {
            Data.Add(key, value);
        }

        public IEnumerator<KeyValuePair<string, string>> GetEnumerator()
        {
            return Data.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private string normalizeKeyName(string keyName)
        {
            // A colon inside a name would read as an extra level, so it becomes a double
            // underscore: a:b becomes a__b.
            var newKeyName = keyName.Replace(":", "__").Replace(@"\", ":");
            if (newKeyName.StartsWith(":"))
            {
                newKeyName = newKeyName.Substring(1);
            }
            return newKeyName;
        }
    }
}
