using System;
using System.Linq;
using Nornenia.Unify.Common;
using Nornenia.WCF;

namespace Nornenia.Unify.WCF
{
    public partial class SettingsProvider
    {
        /// <summary>
        /// The provider that UnifyWcf keeps per tenant (GetSettingsProvider): all settings names at tenant level,
        /// read for the service's current user (whose tenant is <paramref name="tenantId"/>).
        /// </summary>
        public SettingsProvider(NorneniaWCF norneniaWCF, int tenantId)
            : this(norneniaWCF, new UnifyWcfConfiguration(), SettingsLevel.Tenant,
                   Enum.GetValues(typeof(SettingsName)).Cast<SettingsName>().Distinct().ToArray())
        {
            TenantId = tenantId;
        }

        /// <summary>The tenant the provider was made for (0 when made by the general constructor).</summary>
        public int TenantId { get; private set; }

        /// <summary>
        /// Called for every cached provider after a setting was stored (UnifyWcf.Setting_Set):
        /// the provider re-reads that setting, so the next lookup sees the new value.
        /// </summary>
        public void AfterSave(Setting setting)
        {
            if (setting == null || string.IsNullOrEmpty(setting.Name))
                return;
            Reset(setting.Name);
        }

        /// <summary>Called after a setting row was deleted: the provider re-reads that setting.</summary>
        public void AfterDelete(Setting setting)
        {
            if (setting == null)
                return;
            AfterDelete(setting.Name);
        }

        /// <summary>Called after all rows of a setting name were deleted: the provider re-reads that setting.</summary>
        public void AfterDelete(string settingName)
        {
            if (string.IsNullOrEmpty(settingName))
                return;
            Reset(settingName);
        }
    }
}
