using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;

namespace Nornenia.Unify.Common
{
    /// <summary>
    /// Installation defaults of settings that have no stored value at any level (SettingsProvider
    /// falls back to them). They come from the application configuration: an appSettings key
    /// "SettingsDefaults:&lt;SettingsName&gt;" gives the default value of that setting, as a tenant level
    /// row. <see cref="Settings"/> is null when the configuration names no defaults.
    /// </summary>
    public static partial class SettingsDefaults
    {
        /// <summary>Prefix of the appSettings keys that hold a default.</summary>
        public const string AppSettingsPrefix = "SettingsDefaults:";

        private static readonly Lazy<Dictionary<SettingsName, CascadingSetting>> settings =
            new Lazy<Dictionary<SettingsName, CascadingSetting>>(() => Load(ConfigurationManager.AppSettings.AllKeys.Select(k => new KeyValuePair<string, string>(k, ConfigurationManager.AppSettings[k]))));

        /// <summary>The defaults by setting name, or null when none are configured.</summary>
        public static Dictionary<SettingsName, CascadingSetting> Settings
        {
            get { return settings.Value; }
        }

        /// <summary>
        /// Builds the defaults from configuration entries: keys with <see cref="AppSettingsPrefix"/> whose
        /// rest is a <see cref="SettingsName"/> member (case-sensitive, as the stored names); other keys
        /// are ignored. Null when no entry is a default.
        /// </summary>
        public static Dictionary<SettingsName, CascadingSetting> Load(IEnumerable<KeyValuePair<string, string>> entries)
        {
            Dictionary<SettingsName, CascadingSetting> result = new Dictionary<SettingsName, CascadingSetting>();
            foreach (KeyValuePair<string, string> entry in entries ?? Enumerable.Empty<KeyValuePair<string, string>>())
            {
                if (entry.Key == null || !entry.Key.StartsWith(AppSettingsPrefix, StringComparison.Ordinal))
                    continue;
                string name = entry.Key.Substring(AppSettingsPrefix.Length);
                if (!Enum.IsDefined(typeof(SettingsName), name))
                    continue;
                SettingsName settingsName = (SettingsName)Enum.Parse(typeof(SettingsName), name);
                result[settingsName] = new CascadingSetting
                {
                    Name = name,
                    ReadOnly = true,
                    Settings = new List<Setting> { new Setting { Name = name, Level = SettingsLevel.Tenant, Value = entry.Value } }
                };
            }
            return result.Count == 0 ? null : result;
        }
    }
}
