using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using inPoint.Common;
using inPoint.Plugins.CommandAction.FolderTemplates;
using Newtonsoft.Json;
using Nornenia.Security;
using Nornenia.WCF;

namespace Nornenia.Unify.Common.FolderTemplates
{
    /// <summary>
    /// Storage, permissions and use of the folder templates (TemplatesController, FolderTemplateDataAccess).
    /// <para>All templates of a tenant are kept as one JSON list in the tenant-level setting
    /// <see cref="SettingName"/>; each template belongs to the site of the folder it was made from
    /// (<see cref="FolderTemplate.Folder"/>'s item URI). Callers read the whole list, filter it per site with
    /// <see cref="IsSameSite"/>, and write the whole list back.</para>
    /// </summary>
    public partial class FolderTemplateUtils : IFolderTemplateUtils
    {
        /// <summary>Name of the tenant setting that holds the templates.</summary>
        public const string SettingName = "inPoint.FolderTemplates";

        private static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.None,
            NullValueHandling = NullValueHandling.Ignore,
        };

        private readonly ItemUriRelocator _relocator;

        public FolderTemplateUtils(ItemUriRelocator relocator)
        {
            _relocator = relocator ?? throw new ArgumentNullException(nameof(relocator));
        }

        /// <summary>Every template of the current tenant (an empty list when none is stored).</summary>
        public Task<List<FolderTemplate>> GetTemplates(IUriInfos info)
        {
            Require(info);
            Dictionary<string, string> values = info.UnifyWcf.Setting_GetValues(new[] { SettingName }, 0, 0, 0, null);
            string json = null;
            if (values != null)
                values.TryGetValue(SettingName, out json);
            List<FolderTemplate> templates = string.IsNullOrWhiteSpace(json)
                ? null
                : JsonConvert.DeserializeObject<List<FolderTemplate>>(json, JsonSettings);
            return Task.FromResult(templates ?? new List<FolderTemplate>());
        }

        /// <summary>Stores <paramref name="templates"/> as the tenant's template list (replacing the stored one).</summary>
        public Task SetTemplates(IUriInfos info, List<FolderTemplate> templates)
        {
            Require(info);
            string json = JsonConvert.SerializeObject(templates ?? new List<FolderTemplate>(), JsonSettings);

            // The tenant row, when there is one, is updated in place (Setting_Set updates by id).
            Setting existing = info.UnifyWcf
                .Setting_GetAllSettings(new[] { SettingName }, SettingsLevel.Tenant, 0, 0, 0, null, null, null)?
                .Where(cascading => cascading?.Settings != null)
                .SelectMany(cascading => cascading.Settings)
                .FirstOrDefault(setting => setting != null && setting.Level == SettingsLevel.Tenant
                                           && string.Equals(setting.Name, SettingName, StringComparison.Ordinal));

            Setting row = existing ?? new Setting { Name = SettingName, Level = SettingsLevel.Tenant, TenantId = -1, UserId = 0 };
            row.Value = json;
            row.Enabled = true;
            info.UnifyWcf.Setting_Set(row);
            return Task.CompletedTask;
        }

        /// <summary>True when the template was made in the site of the request's item.</summary>
        public bool IsSameSite(FolderTemplate template, IUriInfos info)
        {
            if (template?.Folder == null || info == null)
                return false;
            Tuple<int, int> templateSite = _relocator.GetSite(template.Folder.ItemUri);
            Tuple<int, int> requestSite = _relocator.GetSite(info.ItemUri);
            return templateSite != null && requestSite != null && templateSite.Equals(requestSite);
        }

        /// <summary>Owners (a user, or a member of an owner group) may change and delete a template.</summary>
        public bool IsAllowedToEditOrDelete(FolderTemplate template, IUriInfos info)
        {
            return template != null && info?.Principal != null && IsListed(template.Owners, info);
        }

        /// <summary>
        /// A template without target users may be used by everybody; otherwise by its target users (or members of
        /// its target groups) and by its owners.
        /// </summary>
        public bool IsAllowedToUse(FolderTemplate template, IUriInfos info)
        {
            if (template == null || info?.Principal == null)
                return false;
            if (template.TargetUsers == null || template.TargetUsers.Count == 0)
                return true;
            return IsListed(template.TargetUsers, info) || IsListed(template.Owners, info);
        }

        /// <summary>
        /// A template with a target folder name creates only below a folder of that name (compared without case);
        /// one without it, below any folder.
        /// </summary>
        public bool CanCreateBelow(FolderTemplate template, IUriInfos info)
        {
            if (template == null || info == null)
                return false;
            if (string.IsNullOrWhiteSpace(template.TargetFolderName))
                return true;
            HierarchyElement target = info.Element_Get(info.ItemUri).GetAwaiter().GetResult();
            if (target == null)
                return false;
            return string.Equals(target.Name, template.TargetFolderName, StringComparison.OrdinalIgnoreCase)
                || string.Equals(target.WebDavName, template.TargetFolderName, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Creates the template's folder tree below <paramref name="target"/>: the top folder named
        /// <paramref name="folderName"/> (the template's name when empty) with <paramref name="values"/> set on it,
        /// then each child folder under its own name, depth first. With <paramref name="copyExtraFields"/> the
        /// template's extra field values are copied, with <paramref name="copyRights"/> each folder that does not use
        /// the default ACL gets the template's rights, with <paramref name="copyRules"/> the template's security
        /// rules are created on it. Gives the new top folder.
        /// </summary>
        public async Task<HierarchyElement> CreateFromTemplate(HierarchyElement target, HierarchyElementRecursive template, string folderName,
            IUriInfos info, int userId, Dictionary<string, object> values, CancellationToken cancellationToken,
            bool copyRights, bool copyRules, bool copyExtraFields)
        {
            if (target == null) throw new ArgumentNullException(nameof(target));
            if (template == null) throw new ArgumentNullException(nameof(template));
            Require(info);

            string name = string.IsNullOrWhiteSpace(folderName) ? template.Name : folderName;
            string createdUri = CreateTree(info, target.ItemUri, template, name, userId, values, cancellationToken, copyRights, copyRules, copyExtraFields);
            return await info.Element_Get(createdUri);
        }

        private string CreateTree(IUriInfos info, string parentItemUri, HierarchyElementRecursive node, string name, int userId,
            Dictionary<string, object> values, CancellationToken cancellationToken, bool copyRights, bool copyRules, bool copyExtraFields)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var folder = new HierarchyElement
            {
                Name = name,
                WebDavName = name,
                Description = node.Description,
                FormatId = node.FormatId,
                ElementType = node.ElementType,
                CreatorId = userId,
                ModifiedId = userId,
            };
            folder.CreationDate = folder.ModifiedDate = DateTime.Now;

            if (copyExtraFields && node.ExtraFields != null)
            {
                foreach (KeyValuePair<ElementField, HierarchyItemExtraField> field in node.ExtraFields)
                    folder.ExtraFields[field.Key] = field.Value;
            }

            if (values != null && values.Count > 0)
            {
                ElementFormat format = info.UnifyWcf.GetElementFormat(node.FormatId, false);
                foreach (KeyValuePair<string, object> value in values)
                    folder[value.Key, format] = value.Value;
            }

            // A clash gives the repository's recommended name instead of a failure, as for a plain folder create.
            NameUnique nameCheck = info.UnifyWcf.ValidateElementNameForCreate(folder.WebDavName, parentItemUri, folder.FormatId);
            if (nameCheck?.RecommendedName != null)
                folder.WebDavName = nameCheck.RecommendedName;

            string created = info.NorneniaWcf.RepositoryCreateItem(parentItemUri, folder.ToNameValueList());
            created = _relocator.Relocate(parentItemUri, created);

            if (copyRights && !node.DefaultAcl && node.Rights != null && node.Rights.Count > 0)
                info.NorneniaWcf.RepositorySetSecurity(created, node.Rights, false);

            if (copyRules && node.Rules != null)
            {
                foreach (HierarchyElementRule rule in node.Rules)
                {
                    if (rule?.Rule == null)
                        continue;
                    int ruleId = info.NorneniaWcf.RepositoryCreateItemSecurityRule(created, rule.Rule.Name, rule.Rule.Description);
                    rule.Rule.RuleId = ruleId;
                    info.NorneniaWcf.RepositorySetSecurityRule(created, rule.Rule, rule.Rights ?? new List<AssignedRights>());
                    if (rule.Rule.SecurityRuleParams != null && rule.Rule.SecurityRuleParams.Count > 0)
                        info.NorneniaWcf.RepositoryDefineSecurityRuleParameters(created, ruleId, rule.Rule.SecurityRuleParams);
                }
            }

            if (node.Children != null)
            {
                foreach (HierarchyElementRecursive child in node.Children)
                {
                    if (child == null)
                        continue;
                    CreateTree(info, created, child, child.Name, userId, null, cancellationToken, copyRights, copyRules, copyExtraFields);
                }
            }
            return created;
        }

        /// <summary>True when the current user is one of the listed users or a member of one of the listed groups.</summary>
        private static bool IsListed(List<MessageRecipientById> recipients, IUriInfos info)
        {
            if (recipients == null || recipients.Count == 0)
                return false;
            int userId = info.Principal.Id;
            foreach (MessageRecipientById recipient in recipients)
            {
                if (recipient == null)
                    continue;
                if (recipient.Type == RecipientType.User && recipient.Id == userId)
                    return true;
                if (recipient.Type == RecipientType.Group && info.UnifyWcf.UserGroup_IsUserInGroup(userId, recipient.Id))
                    return true;
            }
            return false;
        }

        private static void Require(IUriInfos info)
        {
            if (info == null) throw new ArgumentNullException(nameof(info));
            if (info.UnifyWcf == null || info.NorneniaWcf == null)
                throw new InvalidOperationException("The folder templates need the request's UnifyWcf and NorneniaWCF.");
        }
    }
}
