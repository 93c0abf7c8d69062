// Texts of VersionCleanUpJob, embedded from Properties/Resources.resx as
// "inPoint.Jobs.Properties.Resources.resources" (generated-style accessor class, written by hand).
using System.Globalization;
using System.Resources;

namespace inPoint.Jobs.Properties
{
    internal static class Resources
    {
        private static ResourceManager resourceMan;

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("inPoint.Jobs.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static CultureInfo Culture { get; set; }

        internal static string Logging_LoggerModule => ResourceManager.GetString("Logging_LoggerModule", Culture);
        internal static string CleanupEntry_AnyFormat => ResourceManager.GetString("CleanupEntry_AnyFormat", Culture);
        internal static string CleanupEntry_ToString => ResourceManager.GetString("CleanupEntry_ToString", Culture);
        internal static string SqlIF_Settings => ResourceManager.GetString("SqlIF_Settings", Culture);
        internal static string Exception_InvalidCleanupKeepVersionType => ResourceManager.GetString("Exception_InvalidCleanupKeepVersionType", Culture);
        internal static string Exception_TenantSetting_InvalidSettingsLevel => ResourceManager.GetString("Exception_TenantSetting_InvalidSettingsLevel", Culture);
        internal static string Exception_IdmUserModuleIsNUll => ResourceManager.GetString("Exception_IdmUserModuleIsNUll", Culture);
        internal static string Exception_IdmUserModuleManagerIsNUll => ResourceManager.GetString("Exception_IdmUserModuleManagerIsNUll", Culture);
        internal static string CleanupForTenant_TenantIsNotCheckedBecauseNoSettingIsSet => ResourceManager.GetString("CleanupForTenant_TenantIsNotCheckedBecauseNoSettingIsSet", Culture);
        internal static string Exception_InvalidSearchResult => ResourceManager.GetString("Exception_InvalidSearchResult", Culture);
        internal static string ValueSeparator => ResourceManager.GetString("ValueSeparator", Culture);
        internal static string Period => ResourceManager.GetString("Period", Culture);
        internal static string CleanupForTenant_DocumentUriIsNotCleaned_BECAUSE_NoSettingsFound => ResourceManager.GetString("CleanupForTenant_DocumentUriIsNotCleaned_BECAUSE_NoSettingsFound", Culture);
        internal static string CleanupForTenant_DocumentUriIsNotCleaned_BECAUSE_Setting => ResourceManager.GetString("CleanupForTenant_DocumentUriIsNotCleaned_BECAUSE_Setting", Culture);
        internal static string CleanupForTenant_Exception => ResourceManager.GetString("CleanupForTenant_Exception", Culture);
        internal static string JobError_Exception => ResourceManager.GetString("JobError_Exception", Culture);
        internal static string CleanupForTenant_Exception2 => ResourceManager.GetString("CleanupForTenant_Exception2", Culture);
        internal static string CleanupForTenant_END => ResourceManager.GetString("CleanupForTenant_END", Culture);
        internal static string CleanupForTenant_HandleIFolderVersions_DetailTrace => ResourceManager.GetString("CleanupForTenant_HandleIFolderVersions_DetailTrace", Culture);
        internal static string CleanupForTenant_NotToBeCleaned => ResourceManager.GetString("CleanupForTenant_NotToBeCleaned", Culture);
        internal static string Exception_CleanupForTenant_HandleIFolderVersions_InvalidType => ResourceManager.GetString("Exception_CleanupForTenant_HandleIFolderVersions_InvalidType", Culture);
        internal static string CleanupForTenant_TheVersionIsKept => ResourceManager.GetString("CleanupForTenant_TheVersionIsKept", Culture);
        internal static string CleanupForTenant_TheVersionIsNotKept => ResourceManager.GetString("CleanupForTenant_TheVersionIsNotKept", Culture);
        internal static string CleanupForTenant_Stats => ResourceManager.GetString("CleanupForTenant_Stats", Culture);
    }
}
