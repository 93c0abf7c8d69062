/*
 * Resolves a tenant's default archive and archive unit, and exposes service operations for page
 * data, user and group administration, and element links. Most operations first read
 * CurrentNorneniaUser, then check root or principal-item access where needed, and pass the work to
 * the UserModule manager or the DocDeskModule singleton. After a change, several operations clear
 * caches so later reads do not return stale state: the ServerCache user-data entry, cached user
 * info, or the security cache. Private page data is keyed by the caller's user id, and public data
 * by a null user id under a page id from GetPublicPageId. The Global link queries pass a user id
 * of -1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Security;
using Nornenia.API;
using Nornenia.Archive.API;
using Nornenia.Archive.Config.Client;
using Nornenia.Common.Extensions;
using HierarchyCommon;
using log4net;
using System.Data;
using Nornenia.Archive;
using workplace;
using Nornenia.DB;
using Nornenia.DB; using static Nornenia.DB.DBAccess;
using Nornenia.Forms;
using Nornenia.Utils;
using Nornenia.Notification;
using System.Net.Http;
using System.ServiceModel.Web;

using Nornenia.Archive.Common;
using workplace.server.usermodule;
using workplace.server.usermodule.ADSynchronisation;
using workplace.server.docdeskmodule;
using HierarchyModule;
using workplace.AccessControlCommon;
using workplace.AccessControlModule;
using inPoint.Fulltext.API;

namespace Nornenia.WCF
{
    /// <summary>
    /// WCF class to make DLL C# functions available for the workplace clients
    /// </summary>
    public partial class NorneniaWCF : INorneniaWCF, INorneniaWCFinternal
    {
        /// <summary>
        /// Tries sources in a fixed order. First it takes the first archive repository the
        /// hierarchy returns for the tenant. Failing that, it reads the configured archives for the
        /// tenant and returns null if there are none. If no archive yields any unit, it returns the
        /// lowest-id archive with a null unit. If exactly one archive/unit pair exists, it returns
        /// that pair. Otherwise it returns the lowest archive id, then the lowest unit id.
        /// </summary>
        public DefaultArchiveUnitInfo GetDefaultInfo(int tenantId)
        {
            // FirstOrDefault keeps whatever order the hierarchy returns, so with several archive
            // repositories for one tenant, the first listed wins and the config lookup below is
            // skipped.
            var hierarchyA =
                HierarchyModule.HierarchyModule.Instance.GetRepositories(RepositoryObjectType.Archive, true, false)
                    .Where(h => h.tenantId == tenantId)
                    .FirstOrDefault();

            if (hierarchyA != null)
            {
                return new DefaultArchiveUnitInfo()
                {
                    ArchiveId = hierarchyA.archiveID, ArchiveUnitId = (short?)hierarchyA.archiveUnitID
                };
            }

            var configFile = NorneniaArchiveConnect.ConfigFile;
            var service = new ConfigurationService(configFile);
            // A null result from GetArchives is treated as an empty list, so a missing
            // configuration ends in the null return rather than an exception.
            var archives = (service.GetArchives() ?? new Nornenia.Archive.Config.Client.Archive[0]).Where(a => a.TenantId == tenantId).ToArray();
            if (archives.Length == 0)
            {
                return null; // es sind keine archive definiert
            }

            // Units are only requested for archives whose IsArchived is false. Archived ones, and
            // null unit results, get an empty array, so after this line every units value is
            // non-null.
            var archiveCombis = archives.Select(a => new { archive = a, units = (a.IsArchived == false ? service.GetArchiveUnits(a.Id, null) : null) ?? new Nornenia.Archive.Config.Client.Archive.Unit[0] }).ToArray();

            // sind alle units leer? --> erstes archiv nach der id sortiert.
            if (archiveCombis.All(c => c.units == null || c.units.Length == 0))
            {
                // Archives flagged IsArchived are still candidates here, because this branch picks
                // from all tenant archives by Id. Example: archives with Ids 4 and 2, both without
                // units, give ArchiveId 2 and ArchiveUnitId null.
                var archive = archiveCombis.Select(c => c.archive).OrderBy(a => a.Id).First();
                return new DefaultArchiveUnitInfo() { ArchiveId = archive.Id, ArchiveUnitId = null };
            }

            // Flattens to one entry per archive/unit pair. Archives without units drop out, and at
            // least one pair exists because the all-empty case already returned.
            var archivUnits = archiveCombis.SelectMany(c => c.units, (c, t) => new
            {
                archive = c.archive,
                unit = t
            }).ToArray();

            // Shortcut when only one pair is left, so no sorting is needed.
            if (archivUnits.Length == 1)
            {
                return new DefaultArchiveUnitInfo() { ArchiveId = archivUnits[0].archive.Id, ArchiveUnitId = archivUnits[0].unit?.Id };
            }

            // Example: archive 3 with units 5 and 2 plus archive 1 with unit 9 sort to (1,9)
            // first, so the result is archive 1 and unit 9, not the lowest unit id overall.
            var info = archivUnits.OrderBy(c => c.archive.Id).ThenBy(c => c.unit.Id).First();
            return new DefaultArchiveUnitInfo() { ArchiveId = info.archive.Id, ArchiveUnitId = info.unit.Id };

        }

        /// <summary>
        /// Creates a new DefaultArchiveUnitInfo object for the specified short 
        /// and short? values.
        /// </summary>
        /// <param name="archiveId">The archive id.</param>
        /// <param name="archiveUnitId">The archive unit id.</param>
        /// <returns>A new DefaultArchiveUnitInfo object.</returns>
        private DefaultArchiveUnitInfo createDefaultArchiveUnitInfo(short archiveId, short? archiveUnitId = null)
        {
            // Fills the same two fields the default lookup returns; leaving archiveUnitId out
            // yields the archive-only form.
            return new DefaultArchiveUnitInfo { ArchiveId = archiveId, ArchiveUnitId = archiveUnitId };
        }

        #region User & Group

        /// <summary>
        /// Stores the bytes under the caller's own user id and page id in the caller's tenant. The
        /// cache entry is removed only after the write, so a cached read cannot keep serving the
        /// old bytes.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void UserSetPrivateData(string pageId, byte[] userData)
        {
            var norneniaUser = CurrentNorneniaUser;
            var userId = norneniaUser.Id;
            UserModule.instance().manager().SetUserData(norneniaUser.TenantId, userId.Value, pageId, userData);

            // purge cache
            ServerCache.Remove(GetCacheUserDataKey(pageId, userId.Value));
        }

        /// <summary>
        /// Clears the caller's own entry for the page, then drops the matching ServerCache key, in
        /// the same order as the set operation.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void UserClearPrivateData(string pageId)
        {
            var norneniaUser = CurrentNorneniaUser;
            var userId = norneniaUser.Id;
            UserModule.instance().manager().ClearUserData(norneniaUser.TenantId, userId.Value, pageId);

            // purge cache
            ServerCache.Remove(GetCacheUserDataKey(pageId, userId.Value));
        }

        /// <summary>
        /// Reads through the manager's private-data call for the caller's user id.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public byte[] UserGetPrivateData(string pageId)
        {
            var norneniaUser = CurrentNorneniaUser;
            var userId = norneniaUser.Id;
            byte[] data = UserModule.instance().manager().GetUserPrivateData(norneniaUser.TenantId, userId.Value, pageId);
            return data;
        }

        /// <summary>
        /// Public data is written with a null user id, and the page id is first mapped through
        /// GetPublicPageId. It is therefore one shared entry per tenant and page, not per user.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void UserSetPublicData(string pageId, byte[] userData)
        {
            var norneniaUser = CurrentNorneniaUser;
            pageId = GetPublicPageId(pageId);
            UserModule.instance().manager().SetUserData(norneniaUser.TenantId, null, pageId, userData);
        }

        /// <summary>
        /// Uses the same page-id mapping as the set operation, so it targets the entry that
        /// operation wrote.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void UserClearPublicData(string pageId)
        {
            var norneniaUser = CurrentNorneniaUser;
            pageId = GetPublicPageId(pageId);
            UserModule.instance().manager().ClearUserData(norneniaUser.TenantId, null, pageId);
        }

        /// <summary>
        /// Reads the shared entry. The page id must go through GetPublicPageId here too, or the
        /// lookup would miss the stored entry.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public byte[] UserGetPublicData(string pageId)
        {
            var norneniaUser = CurrentNorneniaUser;
            pageId = GetPublicPageId(pageId);
            byte[] data = UserModule.instance().manager().GetUserData(norneniaUser.TenantId, null, pageId);
            return data;
        }

        /// <summary>
        /// Passes the caller's user id to GetUserData, the same manager call the public read uses
        /// with a null id, unlike UserGetPrivateData.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public byte[] UserGetAnyData(string pageId)
        {
            var norneniaUser = CurrentNorneniaUser;
            var userId = norneniaUser.Id;
            byte[] data = UserModule.instance().manager().GetUserData(norneniaUser.TenantId, userId.Value, pageId);
            return data;
        }

        /// <summary>
        /// Removes every entry of the caller whose key starts with keyPrefix; other users' data and
        /// public data are left alone.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void UserClearPrivateDataWithPrefix(string keyPrefix)
        {
            var norneniaUser = CurrentNorneniaUser;

            UserModule.instance().manager().ClearUserDataWithPrefix(norneniaUser.TenantId, norneniaUser.Id.Value, keyPrefix);
        }

        /// <summary>
        /// Public entries are shared by the whole tenant, so only root may bulk-clear them; the
        /// root check runs before any data is touched.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void UserClearPublicDataWithPrefix(string keyPrefix)
        {
            var norneniaUser = CurrentNorneniaUser;
            EnsureUserIsRoot(norneniaUser, NorneniaMessages.E40105_OPERATION_IS_NOT_ALLOWED);

            UserModule.instance().manager().ClearUserDataWithPrefix(norneniaUser.TenantId, null, keyPrefix);
        }

        /// <summary>
        /// Root-only tenant-wide prefix clear through ClearAnyUserDataWithPrefix, which is not
        /// limited to one user id.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void UserClearAllDataWithPrefix(string keyPrefix)
        {
            var norneniaUser = CurrentNorneniaUser;
            EnsureUserIsRoot(norneniaUser, NorneniaMessages.E40281_THIS_OPERATION_IS_NOT_ALLOWED_FOR_NON_ROOT_USERS);

            UserModule.instance().manager().ClearAnyUserDataWithPrefix(norneniaUser.TenantId, keyPrefix);
        }

        /// <summary>
        /// Root-only; removes the given key through ClearAnyUserData for the caller's tenant, with
        /// no user id passed.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void UserClearAllData(string key)
        {
            var norneniaUser = CurrentNorneniaUser;
            EnsureUserIsRoot(norneniaUser, NorneniaMessages.E40465_CURRENTLY_ONLY_ROOT_USERS_CAN_CLEAR_ALL_USER_DATA);

            UserModule.instance().manager().ClearAnyUserData(norneniaUser.TenantId, key);
        }

        /// <summary>
        /// Deletes a user.
        /// </summary>
        /// <param name="userId">ID of a user.</param>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void UserDelete(int userId)
        {
            // The check uses IsRoot with an explicit throw instead of EnsureUserIsRoot, and raises
            // NotAuthorizedException before any deletion.
            var norneniaUser = CurrentNorneniaUser;
            if (IsRoot(norneniaUser) == false)
            {
                throw new NotAuthorizedException(NorneniaMessages.E38649_ONLY_ROOT_USER_CAN_DELETE_USERS);
            }
            // DeleteUsers takes a list, so the single id is wrapped; the cached user info is
            // cleared only after the delete call returns.
            UserModule.instance().manager().DeleteUsers(new List<int>() { userId });

            // purge cache
            workplace.server.usermodule.Manager.CacheClearUserInfo(userId);
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool UserDisableById(int userId)
        {
            var norneniaUser = CurrentNorneniaUser;
            EnsureUserIsRoot(norneniaUser, NorneniaMessages.E40611_DISABLING_USERS_ONLY_POSSIBLE_FOR_ROOT_USERS);

            // Disabling sets the deletion state to Locked rather than deleting. The id is passed
            // and the Guid slot is null, which is the reverse of the Guid overload.
            var result = UserModule.instance().manager().SetUserDeleteState(norneniaUser, userId, null, null, UserDeletionState.Locked);

            // purge cache
            workplace.server.usermodule.Manager.CacheClearUserInfo(userId);

            return result;
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool UserDisableByGuid(Guid userGuid)
        {
            var norneniaUser = CurrentNorneniaUser;
            EnsureUserIsRoot(norneniaUser, NorneniaMessages.E40611_DISABLING_USERS_ONLY_POSSIBLE_FOR_ROOT_USERS);

            // The Guid variant of disabling; the cache is cleared by the same Guid.
            var result = UserModule.instance().manager().SetUserDeleteState(norneniaUser, null, userGuid, null, UserDeletionState.Locked);

            // purge cache
            workplace.server.usermodule.Manager.CacheClearUserInfo(userGuid);

            return result;
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool UserEnableById(int userId)
        {
            var norneniaUser = CurrentNorneniaUser;
            EnsureUserIsRoot(norneniaUser, NorneniaMessages.E40712_ENABLING_USERS_ONLY_POSSIBLE_FOR_ROOT_USERS);

            // Enabling sets the state back to NotDeleted, the counterpart of Locked in the disable
            // operations.
            var result = UserModule.instance().manager().SetUserDeleteState(norneniaUser, userId, null, null, UserDeletionState.NotDeleted);

            // purge cache
            workplace.server.usermodule.Manager.CacheClearUserInfo(userId);

            return result;
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool UserEnableByGuid(Guid userGuid)
        {
            var norneniaUser = CurrentNorneniaUser;
            EnsureUserIsRoot(norneniaUser, NorneniaMessages.E40712_ENABLING_USERS_ONLY_POSSIBLE_FOR_ROOT_USERS);

            // The Guid variant of enabling; the result is the manager's bool, returned unchanged.
            var result = UserModule.instance().manager().SetUserDeleteState(norneniaUser, null, userGuid, null, UserDeletionState.NotDeleted);

            // purge cache
            workplace.server.usermodule.Manager.CacheClearUserInfo(userGuid);

            return result;
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void UserAddToGroup(int userId, int groupId)
        {
            var norneniaUser = CurrentNorneniaUser;

            // Access is checked against the target group, with the user listed as the principal
            // being added, before any membership change.
            EnsurePrincipalItemAccess(norneniaUser, groupId, principalIds: new[] { userId });

            var groupList = new UserGroupList();
            // The manager takes a group list, so a one-element UserGroupList is built for the
            // target group.
            groupList.Add(new UserGroup() { userGroupID = groupId, userType = UserType.User });

            UserModule.instance().manager().AddUserToGroups(norneniaUser, userId, groupList);

            // purge cache
            workplace.server.usermodule.Manager.CacheClearUserInfo(userId);
            // Membership changes what a user may access, so the security cache is cleared as well
            // as this user's cached info.
            SecurityManager.CacheClearSecurity();
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void UserRemoveFromGroup(int userId, int groupId)
        {
            var norneniaUser = CurrentNorneniaUser;

            // removeMembers is set because this shrinks the group; the access check may treat
            // removal differently from adding.
            EnsurePrincipalItemAccess(norneniaUser, groupId, removeMembers: true, principalIds: new[] { userId });

            var groupList = new UserGroupList();
            groupList.Add(new UserGroup() { userGroupID = groupId, userType = UserType.User });

            UserModule.instance().manager().RemoveUserFromGroups(norneniaUser, userId, groupList);

            // purge cache
            workplace.server.usermodule.Manager.CacheClearUserInfo(userId);
            SecurityManager.CacheClearSecurity();
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void GroupAddToGroup(int childGroupId, int targetGroupId)
        {
            var norneniaUser = CurrentNorneniaUser;

            // The child group goes in the groupIds list with no user principals, so the check
            // covers adding a group member.
            EnsurePrincipalItemAccess(norneniaUser, targetGroupId, principalIds: null, groupIds: new[] { childGroupId });

            // The empty list is passed in the position where GroupUpdateMembers receives user ids,
            // so only the child group is added. No AD synchronizer or transaction is used.
            UserModule.instance().manager().GroupUpdateMembers(norneniaUser, targetGroupId,
                new List<int>() { childGroupId }, new List<int>(), adSynchronizer: null, transaction: null);

            // purge caches
            workplace.server.usermodule.Manager.CacheClearUserInfos();
            // Nested groups can affect many users, so all cached user infos are cleared, not one.
            SecurityManager.CacheClearSecurity();
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void GroupUpdateMembers(int groupId, List<int> subGroupIds, List<int> userIds)
        {
            var norneniaUser = CurrentNorneniaUser;

            // Null lists stay null through ?.ToArray. removeMembers is set because
            // cleanExistingMembership below can drop current members.
            EnsurePrincipalItemAccess(norneniaUser, groupId, removeMembers: true, principalIds: userIds?.ToArray(), groupIds: subGroupIds?.ToArray());

            // cleanExistingMembership: true makes the passed lists replace the membership instead
            // of adding to it.
            UserModule.instance().manager().GroupUpdateMembers(norneniaUser, groupId, subGroupIds, userIds, adSynchronizer: null, transaction: null, cleanExistingMembership: true);

            // purge caches
            workplace.server.usermodule.Manager.CacheClearUserInfos();
            SecurityManager.CacheClearSecurity();
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public GroupInfo GroupCreate(int tenantId, string userGroupName, string userGroupDescription, string email)
        {
            var norneniaUser = CurrentNorneniaUser;

            var groupDetails = new GroupDetails
                               {
                                   Description = userGroupDescription,
                                   DisplayName = userGroupName,
                                   Email = email,
                                   GroupName = userGroupName,
                                   PrincipalSource = PrincipalSource.NorneNia,
                                   PrincipalType = PrincipalType.Group,
                                   TenantId = tenantId
                               };
            // Name is computed from the already-filled object, so it must run after the
            // initializer and before the access check and insert.
            groupDetails.Name = GroupDetails.GetCalculatedFQDN(groupDetails);

            // The check receives the full principal object, since no group id exists yet.
            EnsurePrincipalItemAccess(norneniaUser, principal: groupDetails);

            int groupId = UserModule.instance().manager().AddGroupWithMembers(norneniaUser, groupDetails,
                                                                              null,
                                                                              null, null);

            // The result is built from the input values and the new id, not read back from
            // storage, so any value the manager changes is not reflected.
            return new GroupInfo() { Id = groupId, Name = userGroupName, Description = userGroupDescription, EMail = email, TenantId = tenantId };
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool GroupUpdate(GroupDetails groupDetails)
        {
            var norneniaUser = CurrentNorneniaUser;

            // change: true marks this as an update check on the supplied principal before the
            // manager writes it.
            EnsurePrincipalItemAccess(norneniaUser, principal: groupDetails, change: true);
            return UserModule.instance().manager().UpdateGroup(groupDetails);
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void GroupDelete(int groupId)
        {
            var norneniaUser = CurrentNorneniaUser;

            // deleteItem: true asks for the delete right on the group before DeleteGroups runs.
            EnsurePrincipalItemAccess(norneniaUser, groupId, deleteItem: true);

            UserModule.instance().manager().DeleteGroups(new List<int>() { groupId });
            // Clears the security cache after the delete, since permissions granted through the
            // removed group must stop applying.
            SecurityManager.CacheClearSecurity();
        }

        #endregion

        #region Link Management

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void UserClearElementLinks()
        {
            var norneniaUser = CurrentNorneniaUser;
            var modul = UserModule.instance().manager();
            // Clears links for the caller's own user id only.
            modul.ClearUserElementLinks(norneniaUser.Id.Value);
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool UserRemoveElementLink(int linkId)
        {
            var norneniaUser = CurrentNorneniaUser;
            // The caller's user id goes in with the link id; the bool result from DocDeskModule is
            // returned unchanged.
            return workplace.server.docdeskmodule.DocDeskModule.Instance.RemoveElementLink(norneniaUser.Id, linkId);
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool UserRemoveElementLinkByUri(string itemUri, LinkType linkType)
        {
            var norneniaUser = CurrentNorneniaUser;
            // Deletes the caller's links of the given type for the exact item URI.
            return workplace.server.docdeskmodule.DocDeskModule.Instance.DeleteAllElementLink(norneniaUser.Id.Value, itemUri, linkType);
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool GlobalRemoveElementLinkByUri(string itemUri)
        {
            // Searches the global list with an exact Url match, and only the first match is
            // removed. No match returns false without calling the module.
            var link = GlobalGetAllLinks().FirstOrDefault(el => el.Url == itemUri);
            if (link != null)
                return UserRemoveElementLink(link.ID);
            else
                return false;
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool UserAddElementLink(string itemUriOrLink, string name, LinkType linkType)
        {
            var norneniaUser = CurrentNorneniaUser;
            // The two trailing -1 values are passed through to AddElementLink as they stand.
            return workplace.server.docdeskmodule.DocDeskModule.Instance.AddElementLink(norneniaUser.Id, itemUriOrLink, name, linkType, -1, -1);
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public List<ElementLink> UserGetElementLinks()
        {
            // LinkItemType.Unknown and ShareDirection.None are passed with no LinkType, unlike the
            // global queries below.
            return workplace.server.docdeskmodule.DocDeskModule.Instance.GetElementLinks(CurrentNorneniaUser.Id, LinkItemType.Unknown, ShareDirection.None);
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public List<ElementLink> GlobalGetAllLinks()
        {
            // The user id -1 with LinkType.Link selects the global link list, which
            // GlobalRemoveElementLinkByUri searches.
            return workplace.server.docdeskmodule.DocDeskModule.Instance.GetElementLinks(new NorneniaUserId() { Value = -1 }, LinkItemType.Unknown, ShareDirection.None, LinkType.Link);
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public List<ElementLink> GlobalGetDocumentLinks()
        {
            // The same global query narrowed to LinkItemType.RepositoryItemType.
            return workplace.server.docdeskmodule.DocDeskModule.Instance.GetElementLinks(new NorneniaUserId() { Value = -1 }, LinkItemType.RepositoryItemType, ShareDirection.None, LinkType.Link);
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void UserDeleteAllElementLink(LinkType linkType)
        {
            // Passes the caller's NorneniaUserId object, unlike the by-URI delete, which passes
            // its Value.
            workplace.server.docdeskmodule.DocDeskModule.Instance.DeleteAllElementLink(CurrentNorneniaUser.Id, linkType);
        }
        #endregion
    }
}
