using Nornenia.Unify.Common;

namespace Nornenia.Unify.WCF
{
    public partial class SettingsProvider
    {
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
