using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using log4net;
using Nornenia.API;
using Nornenia.Archive.Exceptions;
using Nornenia.DB;
using wpcommon;
using static Nornenia.DB.DBAccess;
using Nornenia.Unify.Common;
using workplace.AccessControlCommon;

namespace Nornenia.WCF
{
    /// <summary>
    /// Members of NorneniaWCF that the admin, user, lookup, WebDAV and security operations use.
    /// </summary>
    public partial class NorneniaWCF
    {
        #region Logging

        /// <summary>The class's logger under the name ParseNorneniaItemUri uses.</summary>
        private static ILog Logger => _log;

        /// <summary>Logs the names of a column list at debug level (admin lookup column calls).</summary>
        private static void DevLogNames(string title, IEnumerable<string> names)
        {
            if (!_log.IsDebugEnabled)
                return;
            _log.Debug(title + ": " + string.Join(", ", (names ?? Enumerable.Empty<string>()).ToArray()));
        }

        /// <summary>Logs an administrative action together with the user who does it.</summary>
        private static void LogUserInfo(NorneniaUser user, string message)
        {
            _log.Info($"User {user?.Name} (id {user?.Id}, tenant {user?.TenantId}) {message}");
        }

        #endregion

        #region Admin data access

        /// <summary>The administrative table access (lookup tables, columns, group references), created on first use.</summary>
        private readonly Lazy<IAdminDbAccess> norneniaDbAccess = new Lazy<IAdminDbAccess>(() => new AdminDbAccess());

        /// <summary>The same administrative access (AdminDeleteLookup reads the repositories of a table through it).</summary>
        private Lazy<IAdminDbAccess> LookupsDbAccessFacade => norneniaDbAccess;

        #endregion

        #region Checks

        /// <summary>
        /// Only root and tenant administrators may do the administrative repository operations;
        /// others get NotAuthorizedException naming what they tried ("to ..." in <paramref name="what"/>).
        /// </summary>
        private void DemandAccess(NorneniaUser currentUser, string what)
        {
            if (currentUser == null)
                throw new NotAuthorizedException($"An anonymous user is not allowed {what}");
            if (IsRoot(currentUser) || IsTenantAdmin(currentUser))
                return;
            throw new NotAuthorizedException($"User {currentUser.Name} is not allowed {what}");
        }

        /// <summary>The lookup column operations work on lookup and document repositories only.</summary>
        private static void EnsureRepoIsLookupOrDoc(int repositoryId, HierarchyCommon.RepositoryObjectType repositoryObjectType)
        {
            switch (repositoryObjectType)
            {
                case HierarchyCommon.RepositoryObjectType.LookupTable:
                case HierarchyCommon.RepositoryObjectType.Document:
                    return;
                default:
                    throw new ArgumentException($"Repository {repositoryId} is a {repositoryObjectType} repository; only lookup and document repositories are allowed here");
            }
        }

        /// <summary>Columns are added to or dropped from tables of the Nornenia schema only.</summary>
        private static void EnsureOwnerIsNorneniaDbSchema(HierarchyCommon.Repository repository, string action)
        {
            string schema = ConfigurationFileManager.NorneniaDbSchema;
            if (!string.Equals(repository.owner, schema, StringComparison.OrdinalIgnoreCase))
                throw new InvalidOperationException($"Cannot {action} table {repository.owner}.{repository.tableName}: only tables owned by {schema} may be changed");
        }

        /// <summary>
        /// Access check of the user and group administration: root may do everything; a tenant
        /// administrator may work on groups and principals of his own tenant; a group owner may
        /// change the members of his own group; everybody else is refused.
        /// </summary>
        private void EnsurePrincipalItemAccess(NorneniaUser currentUser, int groupId = 0, bool removeMembers = false, int[] principalIds = null, int[] groupIds = null,
            PrincipalInfo principal = null, bool change = false, bool deleteItem = false)
        {
            checkTenantIds(currentUser, groupId == 0 ? (int?)null : groupId, principalIds, groupIds, principal, removeMembers, null, change, deleteItem, null, null);
        }

        /// <summary>
        /// Checks that the group, the principals, the member list and the principal to create or
        /// change all belong to the tenant of <paramref name="currentUser"/> (root: no check) and that
        /// the user may administer them (tenant administrator, or owner of the group for member changes).
        /// </summary>
        private void checkTenantIds(NorneniaUser currentUser, int? groupId, int[] principalIds, int[] groupIds, PrincipalInfo principal, bool? removeMembers,
            List<PrincipalInfo> members, bool? change, bool? deleteItem, int? tenantId, string reason)
        {
            if (currentUser == null)
                throw new NotAuthorizedException("No user");
            if (IsRoot(currentUser))
                return;

            int userTenant = currentUser.TenantId;
            bool isTenantAdmin = IsTenantAdmin(currentUser);
            string what = reason ?? (deleteItem == true ? "delete" : change == true ? "change" : removeMembers == true ? "change the members of" : "add members to");

            if (tenantId.HasValue && tenantId.Value != userTenant)
                throw new NotAuthorizedException($"User {currentUser.Name} may not work on tenant {tenantId.Value}");

            if (principal != null && principal.TenantId.HasValue && principal.TenantId.Value != userTenant)
                throw new NotAuthorizedException($"User {currentUser.Name} may not {what} the principal {principal.Name} of tenant {principal.TenantId}");
            if (principal != null && !isTenantAdmin)
                throw new NotAuthorizedException($"Only tenant administrators may {what} groups");

            if (groupId.HasValue)
            {
                GroupDetails group = workplace.server.usermodule.Manager.SearchGroupsDetails(null, false, null, new[] { groupId.Value })?.FirstOrDefault(g => g.Id == groupId.Value);
                if (group == null)
                    throw new ArgumentException($"Group {groupId.Value} not found");
                if (group.TenantId.HasValue && group.TenantId.Value != userTenant)
                    throw new NotAuthorizedException($"User {currentUser.Name} may not {what} group {group.Name} of tenant {group.TenantId}");
                if (!isTenantAdmin && (deleteItem == true || group.OwnerUserId != currentUser.Id))
                    throw new NotAuthorizedException($"User {currentUser.Name} may not {what} group {group.Name}");
            }
            else if (!isTenantAdmin)
            {
                throw new NotAuthorizedException($"Only tenant administrators may {what} groups");
            }

            var ids = new List<int>();
            if (principalIds != null) ids.AddRange(principalIds);
            if (members != null) ids.AddRange(members.Where(m => m.PrincipalType != PrincipalType.Group).Select(m => m.Id));
            if (ids.Count > 0)
            {
                var users = workplace.server.usermodule.Manager.SearchUsersDetails(null, false, null, ids.Distinct().ToArray()) ?? new List<UserDetails>();
                var foreign = users.Where(u => ids.Contains(u.Id)).FirstOrDefault(u => u.TenantId.HasValue && u.TenantId.Value != userTenant);
                if (foreign != null)
                    throw new NotAuthorizedException($"User {foreign.Name} belongs to tenant {foreign.TenantId}, not to tenant {userTenant}");
            }

            var gids = new List<int>();
            if (groupIds != null) gids.AddRange(groupIds);
            if (members != null) gids.AddRange(members.Where(m => m.PrincipalType == PrincipalType.Group).Select(m => m.Id));
            if (gids.Count > 0)
            {
                var groups = workplace.server.usermodule.Manager.SearchGroupsDetails(null, false, null, gids.Distinct().ToArray()) ?? new List<GroupDetails>();
                var foreign = groups.Where(g => gids.Contains(g.Id)).FirstOrDefault(g => g.TenantId.HasValue && g.TenantId.Value != userTenant);
                if (foreign != null)
                    throw new NotAuthorizedException($"Group {foreign.Name} belongs to tenant {foreign.TenantId}, not to tenant {userTenant}");
            }
        }

        #endregion

        #region Lookup repositories

        /// <summary>
        /// Gives the Nornenia database user the rights on the table of a new lookup repository that
        /// lives in another schema (<paramref name="owner"/>): SELECT, plus INSERT/UPDATE/DELETE when
        /// <paramref name="readWrite"/>. Tables of the Nornenia schema need no grant. A grant the
        /// database refuses is logged, not thrown: the repository exists already.
        /// </summary>
        private static void GrantCurrentUserAdminSecurity(int repositoryId, string owner, bool readWrite)
        {
            string schema = ConfigurationFileManager.NorneniaDbSchema;
            if (string.IsNullOrEmpty(owner) || string.Equals(owner, schema, StringComparison.OrdinalIgnoreCase))
                return;
            HierarchyCommon.Repository repository = HierarchyModule.HierarchyModule.GetServices().GetRepository(repositoryId, true);
            if (repository == null)
                throw new ArgumentException($"Repository {repositoryId} not found");
            string table = repository.tableName;
            if (!IsPlainIdentifier(owner) || !IsPlainIdentifier(table) || !IsPlainIdentifier(schema))
                throw new ArgumentException($"Cannot grant rights on {owner}.{table}: not a plain table name");

            string rights = readWrite ? "SELECT, INSERT, UPDATE, DELETE" : "SELECT";
            try
            {
                using (NorneniaDBConnection db = ConfigurationFileManager.NorneniaDbConnection)
                using (NorneniaDBCommand cmd = db.CreateCommand())
                {
                    cmd.CommandText = $"GRANT {rights} ON {owner}.{table} TO {schema}";
                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                _log.Warn($"Granting {rights} on {owner}.{table} to {schema} for repository {repositoryId} failed", ex);
            }
        }

        private static bool IsPlainIdentifier(string name)
        {
            return !string.IsNullOrEmpty(name) && name.All(c => char.IsLetterOrDigit(c) || c == '_');
        }

        #endregion

        #region Users

        /// <summary>Public user data (UserSetPublicData/UserGetPublicData) is stored under the page id without user; the id must be given.</summary>
        private static string GetPublicPageId(string pageId)
        {
            if (string.IsNullOrWhiteSpace(pageId))
                throw new ArgumentException("pageId must not be empty", nameof(pageId));
            return pageId.Trim();
        }

        /// <summary>Fills the local login data (ExternalInfo) of the given users.</summary>
        private void FillExternalInfo(List<UserDetails> users)
        {
            if (users == null || users.Count == 0)
                return;
            var manager = workplace.server.usermodule.UserModule.instance().manager();
            var infos = manager.GetUserLocalLoginInfos(users.Select(u => u.Id).ToArray()) ?? new List<UserLocalLoginInfo>();
            foreach (var user in users)
                user.ExternalInfo = infos.FirstOrDefault(i => i.UserId == user.Id);
        }

        #endregion

        #region Users and sites

        /// <summary>The user of the given login name (IsItemOperationAllowed for another user).</summary>
        private static NorneniaUser GetNorneniaUserFor(string userName)
        {
            NorneniaUser user = workplace.server.usermodule.Manager.GetUserByNameWithCache(userName);
            if (user == null)
                throw new NotAuthorizedException($"Unknown user {userName}");
            return user;
        }

        // Caches of AllSiteItems and AllFolderTableNames: built on first use, and again after a reload flag is set.
        private static bool _reloadSiteItems = true;
        private static Dictionary<int, List<Nornenia.Unify.Common.SiteItem>> _allSiteItems;
        private static bool _reloadFolderTableNames = true;
        private static Dictionary<int, Dictionary<int, string>> _allFolderTableNames;

        /// <summary>
        /// Per tenant, the first (lowest) hierarchy id of each site type among the tenant's sites
        /// (AllStandardHierarchyIds), taken from AllSiteItems.
        /// </summary>
        private static Dictionary<int, Dictionary<Nornenia.Unify.Common.HierarchySiteType, int>> StandardHierarchyIdsOfAllTenants
        {
            get
            {
                var result = new Dictionary<int, Dictionary<Nornenia.Unify.Common.HierarchySiteType, int>>();
                foreach (var tenantSites in AllSiteItems)
                {
                    result[tenantSites.Key] = tenantSites.Value
                        .GroupBy(s => s.SiteType)
                        .ToDictionary(g => g.Key, g => g.Min(s => s.HierarchyId));
                }
                return result;
            }
        }

        /// <summary>
        /// Checks the field values for creating (isCreate) or changing a folder item: every name must
        /// be a column of the level's repository; only special users (tenant administrators) may set
        /// the ACL columns themselves. On create, the ACL id of the parent folder is given to the new
        /// item unless one is set.
        /// </summary>
        private static List<NameValue> CheckMasterFields_MasterItemFields(bool isSpecialUser, List<NameValue> masterItemFields, HierarchyModule.HierarchyLevel level,
            NorneniaUser user, bool isCreate, int? currentAclId, AclAssignmentType aclAssignmentType)
        {
            var fields = masterItemFields != null ? new List<NameValue>(masterItemFields.Where(f => f != null)) : new List<NameValue>();
            HierarchyCommon.Repository repository = level?.Repository;
            if (repository == null)
                throw new ArgumentException("No repository for the folder level");

            Func<NameValue, bool> isAclField = f => string.Equals(f.Name, StaticStrings.OBJECT_CURRENT_ACL_ID_FIELD_NAME, StringComparison.OrdinalIgnoreCase)
                                                   || string.Equals(f.Name, StaticStrings.OBJECT_IS_INHERIT_ACL_FIELD_NAME, StringComparison.OrdinalIgnoreCase);
            if (!isSpecialUser)
                fields.RemoveAll(f => isAclField(f));

            foreach (NameValue field in fields)
            {
                if (!isAclField(field) && !repository.repositoryFieldList.Contains(field.Name))
                    throw new ArgumentException($"{field.Name} is not a field of repository {repository.tableName}");
            }

            if (isCreate && repository.AclIdColumnExists && currentAclId.HasValue && currentAclId.Value > 0
                && !fields.Any(f => string.Equals(f.Name, StaticStrings.OBJECT_CURRENT_ACL_ID_FIELD_NAME, StringComparison.OrdinalIgnoreCase)))
            {
                fields.Add(new NameValue(StaticStrings.OBJECT_CURRENT_ACL_ID_FIELD_NAME, currentAclId.Value));
            }
            return fields;
        }

        /// <summary>
        /// The item URI for an item operation: an EID is refused when <paramref name="isEidNotAllowed"/>;
        /// a share address is kept as it is when <paramref name="isShareRequired"/>, other addresses
        /// are normalized (ItemUriNormalizer).
        /// </summary>
        public ItemURI CreateItemUri(ItemURI itemUri, bool isEidNotAllowed = false, bool isShareRequired = false, string optExceptionDetails = null)
        {
            if (itemUri == null)
                throw new inPointException(inPointStatus.NothingReadable, $"invalid empty itemURI provided in {optExceptionDetails}", optExceptionDetails);
            if (isEidNotAllowed && itemUri.HasEid)
                throw new inPointException(inPointStatus.ARGUMENT, $"a document URI is not allowed here: {itemUri} ({optExceptionDetails})", optExceptionDetails);
            if (isShareRequired && itemUri.IsShare)
                return itemUri;
            return ItemUriNormalizer.CreateItemUri(itemUri);
        }

        #endregion

        #region Hierarchies

        /// <summary>
        /// After a hierarchy was created or changed: reloads it in the hierarchy module and drops the
        /// per-tenant site caches (AllSiteItems, AllFolderTableNames), which are rebuilt on next use.
        /// </summary>
        private static void UpdateHierarchyAndExtendedHierarchyTenants(int hierarchyId)
        {
            HierarchyModule.HierarchyModule.GetServices().ReloadHierarchy(hierarchyId);
            _reloadSiteItems = true;
            _reloadFolderTableNames = true;
        }

        /// <summary>The archive of the repository (its ArchiveId) among the archives the user reaches; ArgumentException when there is none.</summary>
        private static Nornenia.Archive.ArchiveInfo Aux_GetArchive(Nornenia.Archive.INorneniaArchive archive, Nornenia.Common.Admin.RepositoryWithArchive repository)
        {
            foreach (Nornenia.Archive.ArchiveInfo info in archive.ListArchives(true))
            {
                if (info.Id == repository.ArchiveId)
                    return info;
            }
            throw new ArgumentException($"Archive {repository.ArchiveId} of repository {repository.RepositoryId} is not available");
        }

        #endregion

        #region WebDAV

        /// <summary>Name of the document property that holds a document's WebDAV name.</summary>
        private static class Grid
        {
            public const string WebDavNamePropertyName = "WEBDAV_NAME";
        }

        /// <summary>
        /// Result column set of the WebDAV document lookup. The search engine takes no column set:
        /// null means its default (equality search, no extra ordering).
        /// </summary>
        private static class WebDavResultColumns
        {
            public const string FilteredDavName = null;
        }

        /// <summary>
        /// The item URI of a WebDAV path "/site/folder/sub...": the first segment names the hierarchy
        /// (of the user's tenant or common), each further segment a folder below (by item name, case
        /// ignored). DirectoryNotFoundException when a segment is not found; ArgumentException for an
        /// empty path. Relative paths are not supported, so both forms (fromRoot) resolve from the root.
        /// </summary>
        private static string ResolveHierarchyPathWebDav(NorneniaUser user, string path, bool fromRoot)
        {
            if (string.IsNullOrWhiteSpace(path))
                throw new ArgumentException("empty WebDAV path", nameof(path));
            string[] segments = path.Replace('\\', '/').Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            if (segments.Length == 0)
                throw new ArgumentException("empty WebDAV path", nameof(path));

            HierarchyCommon.HierarchyInfo hierarchy = HierarchyModule.HierarchyModule.GetServices().GetAllHierarchies()
                .Where(h => h.tenantId == 0 || h.tenantId == user.TenantId)
                .FirstOrDefault(h => string.Equals(h.hierarchyName, segments[0], StringComparison.OrdinalIgnoreCase));
            if (hierarchy == null)
                throw new DirectoryNotFoundException($"No site {segments[0]} (path {path})");

            ItemURI uri = new ItemURI(hierarchy.hierarchyID);
            if (segments.Length > 1)
            {
                using (DBContext dbContext = ConfigurationFileManager.CreateOrShareConnection(null, null, false))
                {
                    for (int i = 1; i < segments.Length; i++)
                    {
                        ItemURI next = HierarchyModule.HierarchyModule.Instance.FindItemByName(dbContext, uri, segments[i]);
                        if (next == null)
                            throw new DirectoryNotFoundException($"No folder {segments[i]} below {string.Join("/", segments.Take(i).ToArray())}");
                        uri = next;
                    }
                }
            }
            return uri.ToString();
        }

        #endregion

        /// <summary>Names of the archive events a test notification refers to (NotificationTestSend).</summary>
        private static class NORNENIA_SERVER_ARCHIVE_EVENT
        {
            public const string DBM_DOC_DISPLAY = "DBM_DOC_DISPLAY";
            public const string DBM_DOC_PRINT = "DBM_DOC_PRINT";
        }

        /// <summary>Parameter names of the full-text trigger state command (HierarchyModule.DataAccess.CmdGetSetFtTriggerState).</summary>
        private static class ParamNames
        {
            public const string UserId = "user";
            public const string DisableFtTrigger = "disable";
        }

        /// <summary>Text of a message key: the server has no localized text tables, the key names the message.</summary>
        private static class Localization
        {
            internal static string Text(string key)
            {
                switch (key)
                {
                    case "Search.WorkflowHierarchyNotYetSupported":
                        return "Searching in workflow hierarchies is not yet supported";
                    default:
                        return key;
                }
            }
        }
    }

    /// <summary>String comparisons of the admin column calls.</summary>
    internal static class StringIsEqualExtensions
    {
        /// <summary>Equal names, ignoring case (database column names).</summary>
        public static bool IsEqual(this string value, string other)
        {
            return string.Equals(value, other, StringComparison.OrdinalIgnoreCase);
        }
    }

    /// <summary>Overloads of the administrative data access with fewer arguments.</summary>
    internal static class AdminDbAccessExtensions
    {
        /// <summary>Group references (memberships) of the given users, private groups included.</summary>
        public static List<UserGroupRef> GetUserGroupRef(this IAdminDbAccess access, int tenantId, int[] ids)
        {
            return access.GetUserGroupRef(tenantId, ids, false);
        }

        /// <summary>Group references (memberships) of the given groups, private groups included.</summary>
        public static List<GroupGroupRef> GetGroupGroupRef(this IAdminDbAccess access, int tenantId, int[] ids)
        {
            return access.GetGroupGroupRef(tenantId, ids, false);
        }
    }
}
