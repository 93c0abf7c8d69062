using System;
using System.Configuration;

namespace Nornenia.API
{
    /// <summary>
    /// Settings of the tenant the process serves. Current is created on first use from the
    /// application settings and can be replaced (e.g. when the settings are read from the database).
    /// </summary>
    public partial class TenantCache
    {
        /// <summary>
        /// Suffix of the display/login names of users and groups that inPoint itself manages
        /// (e.g. "nornenia_tenantadmins_1a!@nornenia.local").
        /// </summary>
        public const string DefaultUserDisplayNameSuffix = "@nornenia.local";

        private static TenantCache current;
        private static readonly object sync = new object();

        public TenantCache()
        {
            UserDisplayNameSuffix = DefaultUserDisplayNameSuffix;
        }

        public static TenantCache Current
        {
            get
            {
                if (current == null)
                {
                    lock (sync)
                    {
                        if (current == null)
                            current = FromAppSettings();
                    }
                }
                return current;
            }
            set { current = value; }
        }

        /// <summary>
        /// Read from appSettings key "UserDisplayNameSuffix" when present, otherwise "@nornenia.local".
        /// </summary>
        public string UserDisplayNameSuffix { get; set; }

        private static TenantCache FromAppSettings()
        {
            TenantCache cache = new TenantCache();
            try
            {
                string suffix = ConfigurationManager.AppSettings["UserDisplayNameSuffix"];
                if (!string.IsNullOrEmpty(suffix))
                    cache.UserDisplayNameSuffix = suffix;
            }
            catch (ConfigurationErrorsException)
            {
                // A broken configuration file keeps the default suffix.
            }
            return cache;
        }
    }
}
