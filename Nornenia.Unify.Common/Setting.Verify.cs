/*
 * Checks a Setting before it is stored. A null setting throws ArgumentNullException; a blank name,
 * an undefined level or a missing scope field throws ArgumentException naming the setting. A
 * setting that passes returns silently and is left unchanged.
 */
using System;

namespace Nornenia.Unify.Common
{
    public partial class Setting
    {
        /// <summary>
        /// Checks that a setting about to be stored names its scope: a name, and for its
        /// <see cref="Level"/> the item uri (Element, FolderOrDocument), the site (Item, Site, SiteHelp),
        /// the format (ElementFormat, Format, FormatDocumentManagement) or the hierarchy
        /// (Hierarchy, HierarchyDocumentManagement). Throws <see cref="ArgumentException"/> otherwise.
        /// </summary>
        public static void VerifySetting(Setting setting)
        {
            // This is checked first, so the later messages can read setting.Name without a
            // NullReferenceException.
            if (setting == null)
                throw new ArgumentNullException(nameof(setting));
            if (string.IsNullOrWhiteSpace(setting.Name))
                throw new ArgumentException("The setting has no name.", nameof(setting));
            // A Level cast from an unlisted number, e.g. (SettingsLevel)45, fails here with that
            // number in the message, before the switch would let it through unchecked.
            if (!Enum.IsDefined(typeof(SettingsLevel), setting.Level))
                throw new ArgumentException($"Setting '{setting.Name}': unknown level {(int)setting.Level}.", nameof(setting));

            // Tenant has no case, so a tenant row passes with only its name checked; TenantId is
            // not looked at.
            switch (setting.Level)
            {
                case SettingsLevel.Element:
                case SettingsLevel.FolderOrDocument:
                    if (string.IsNullOrEmpty(setting.ItemUri))
                        throw new ArgumentException($"Setting '{setting.Name}' of level {setting.Level} needs an ItemUri.", nameof(setting));
                    break;
                case SettingsLevel.Item:
                case SettingsLevel.Site:
                case SettingsLevel.SiteHelp:
                    // Ids of zero or below count as unset, so these levels need both a positive
                    // SiteId and a positive HierarchyId; SiteId 3 with HierarchyId 0 throws on the
                    // second check.
                    if (setting.SiteId <= 0)
                        throw new ArgumentException($"Setting '{setting.Name}' of level {setting.Level} needs a SiteId.", nameof(setting));
                    if (setting.HierarchyId <= 0)
                        throw new ArgumentException($"Setting '{setting.Name}' of level {setting.Level} needs a HierarchyId.", nameof(setting));
                    break;
                case SettingsLevel.ElementFormat:
                case SettingsLevel.Format:
                case SettingsLevel.FormatDocumentManagement:
                    if (setting.FormatId <= 0)
                        throw new ArgumentException($"Setting '{setting.Name}' of level {setting.Level} needs a FormatId.", nameof(setting));
                    break;
                case SettingsLevel.Hierarchy:
                case SettingsLevel.HierarchyDocumentManagement:
                    if (setting.HierarchyId <= 0)
                        throw new ArgumentException($"Setting '{setting.Name}' of level {setting.Level} needs a HierarchyId.", nameof(setting));
                    break;
            }
        }
    }
}
