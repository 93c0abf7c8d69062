/*
 * Exposes subscription links, user and group lookups, external-user creation, group-membership
 * checks and per-tenant site and folder-table data as service operations. Subscription calls pass
 * the caller's id and arguments to DocDeskModule, and lookups copy user-module records into
 * UserInfo, GroupInfo or UserGroupDTO objects. ChecksBeforeAddRemoveFromUserGroup applies
 * ownership and tenant rules and validates member ids, optionally inside a caller-supplied
 * connection and transaction. AllSiteItems and AllFolderTableNames are static caches rebuilt
 * lazily while their reload flags are set. The folder-table cache reads AllSiteItems, so reading
 * it can rebuild the site cache first.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Web;
using workplace.server.docdeskmodule;
using log4net.Core;
using Nornenia.API;
using Nornenia.Common;
using Nornenia.Conversion.Service.Contract;
using Nornenia.DB; using static Nornenia.DB.DBAccess;
using Nornenia.Forms;
using Nornenia.Unify.Common;
using log4net;
using workplace.server.usermodule;
using Nornenia.WCF.DTO.User;
using Nornenia.WCF.DTO.Shared;


using System.ServiceModel.Activation;
using System.Web;
using Nornenia.Security;
using System.Security.Principal;
using Nornenia.Archive.API;
using workplace.AccessControlModule;
using workplace.AccessControlCommon;

namespace Nornenia.WCF
{
    /// <summary>
    /// NorneniaWCF implements the services provided by the system.
    /// </summary>
    public partial class NorneniaWCF : INorneniaWCF, INorneniaWCFinternal
    {
        #region Public subscribe, UnSubscribe, list subscribe's
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool UserAddSubscription(string itemUriOrLink, string name, int targetUserId, int targetGroupId)
        {
            // The caller's id is recorded as the link's creator, and the target user and group ids
            // are passed through unchanged, so one call can subscribe another user or a group.
            return DocDeskModule.Instance.AddElementLink(CurrentNorneniaUser.Id, itemUriOrLink, name, LinkType.Subscription, targetUserId, targetGroupId);
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool UserRemoveSubscription(int linkId)
        {
            return DocDeskModule.Instance.UserRemoveSubscription(linkId);
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public List<ElementLink> GlobalGetAllSubscriptions()
        {
            // Unlike UserGetSubscriptions, this passes a user id of -1 rather than the caller's
            // id; the other filter arguments are identical.
            return DocDeskModule.Instance.GetElementLinks(new NorneniaUserId { Value = -1 }, LinkItemType.None, ShareDirection.Star, LinkType.Subscription, null, null);
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public List<ElementLink> UserGetSubscriptions()
        {
            return DocDeskModule.Instance.GetElementLinks(CurrentNorneniaUser.Id, LinkItemType.None, ShareDirection.Star, LinkType.Subscription, null, null);
        }

        #endregion

        #region User and Group details

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public UserInfo UserGetById(int userId)
        {
            // A missing user gives null to the client rather than an exception; UserGetByName
            // below follows the same pattern.
            UserDetails ud = Manager.GetUserDetailsById(userId);
            if (ud != null)
                return UserInfo.FromUserDetails(ud);

            return null;
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public UserInfo UserGetByName(string userName)
        {
            UserDetails ud = Manager.FindUserDetailsByName(userName);
            if (ud != null)
                return UserInfo.FromUserDetails(ud);

            return null;
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public GroupInfo GroupGetById(int groupId)
        {
            GroupInfo gd = null;

            // When the group is not found, gd stays null and the method returns null without
            // loading members.
            UserGroup group = UserModule.GetServices().GetGroupInfo(groupId);
            if (group != null)
            {
                // Members come back as UserGroup records for both users and groups, so userType
                // decides which DTO list each one goes into.
                UserGroupList members = UserModule.GetServices().GetAllGroupMembers(groupId);

                gd = new GroupInfo()
                {
                    Id = group.userGroupID,
                    Name = group.userGroupName,
                    DisplayName = group.displayName,
                    EMail = group.email,
                    Description = group.userGroupDescription,
                    GroupGuid = group.guid,
                    Owner = group.OwnerUserID,
                    Deleted = group.Deleted,
                    TenantId = group.tenantId,
                };

                if (members != null)
                {
                    foreach (UserGroup member in members)
                    {
                        // Each member list is created only when the first member of that kind
                        // appears, so a group with no user members returns UserMembers as null,
                        // not as an empty list; members of any other type are skipped.
                        if (member.userType == UserType.user)
                        {
                            if (gd.UserMembers == null) gd.UserMembers = new List<UserInfo>();
                            UserInfo mu = new UserInfo
                            {
                                Id = member.userGroupID,
                                Name = member.userGroupName,
                                DisplayName = member.displayName,
                                EMail = member.email,
                                Description = member.userGroupDescription,
                                UserGuid = member.guid,
                                MemberLevel = member.MemberLevel,
                                Deleted = member.Deleted,
                                TenantId = member.tenantId
                            };
                            gd.UserMembers.Add(mu);
                        }
                        else if (member.userType == UserType.group)
                        {
                            if (gd.GroupMembers == null) gd.GroupMembers = new List<GroupInfo>();
                            GroupInfo mg = new GroupInfo
                            {
                                Id = member.userGroupID,
                                Name = member.userGroupName,
                                DisplayName = member.displayName,
                                EMail = member.email,
                                Description = member.userGroupDescription,
                                GroupGuid = member.guid,
                                Owner = member.OwnerUserID,
                                MemberLevel = member.MemberLevel,
                                Deleted = member.Deleted,
                                TenantId = member.tenantId
                            };
                            gd.GroupMembers.Add(mg);
                        }
                    }
                }
            }

            return gd;
        }


        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public List<UserGroupDTO> ListUsersGroups(string pattern, SearchUserType type, int pageSize, int pageNumber)
        {
            List<UserGroupDTO> listResult = new List<UserGroupDTO>();
            NorneniaUser user = CurrentNorneniaUser;
            // The caller's tenant and id scope the search, and paging is passed straight through,
            // so page size and numbering follow the user module's rules.
            List<UserGroup> dbResult = UserModule.GetServices().ListUsersGroups(user.TenantId, pattern, type, user.Id.Value, pageSize, pageNumber);
            foreach (UserGroup ug in dbResult)
            {
                // Only id, display name and type are copied, which keeps the paged result small.
                listResult.Add(new UserGroupDTO { Id = ug.ID, DisplayName = ug.displayName, Type = ug.userType });
            }

            return listResult;
        }
        #endregion

        #region External Users non-UPN

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public int UserAddExternal(string itemUri, string email, string name)
        {
            NorneniaUser user = CurrentNorneniaUser;
            // Authorization runs before the user module is called, so an unauthorized caller
            // creates nothing; the new user is tied to the caller's id and tenant.
            if (!SecurityManager.TryAuthorizeFolder(user, FolderAcl.GetFolderAcl(FolderRights.AddUserAndGroup), new ItemURI(itemUri), new List<NameValue>()))
                throw new NotAuthorizedException("No permission to add user.");
            return UserModule.instance().manager().UserAddExternal(email, name, user.Id.Value, user.TenantId);
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool UserIsEmailUniqueForCreate(string itemUri, string email)
        {
            // The right checked is the same AddUserAndGroup right used by UserAddExternal, so a
            // client can check email uniqueness only where it could also create the user.
            if (!SecurityManager.TryAuthorizeFolder(CurrentNorneniaUser, FolderAcl.GetFolderAcl(FolderRights.AddUserAndGroup),
                new ItemUriUtil(itemUri).OriginalItemURI(), new List<NameValue>())) //brisanje subtipa kako bi se dobilo rootID
                throw new NotAuthorizedException("No permission to add user.");
            return UserModule.instance().manager().UserIsEmailUniqueForCreate(email);
        }



        #endregion

        #region Shortcuts


        /// <summary>
        /// Returns a service cache key for per-user data in the form  key.userId
        /// </summary>
        /// <param name="key"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        public static String GetCacheUserDataKey(String key, Int32 userId)
        {
            // For key "Settings" and userId 42 the result is "Settings.42".
            return string.Format("{0}.{1}", key, userId);
        }

        #endregion

        /// <summary>
        /// Throws on any failed rule and returns nothing on success. Exactly one of groupId or
        /// groupDetails must be given; passing neither or both raises ArgumentException.
        /// </summary>
        internal void ChecksBeforeAddRemoveFromUserGroup(NorneniaUser authorizingUser, int? groupId = null, GroupDetails groupDetails = null, bool? isRemove = null, bool? isAdd = null, bool? checkTenantAdminGroup = null, List<PrincipalInfo> members = null, int[] membersIDs = null, int[] membersGroupsIDs = null, NorneniaDBConnection connection = null, IDbTransaction transaction = null)
        {
            // The external context reuses the supplied connection and transaction, so every lookup
            // below sees the caller's uncommitted changes.
            using (var context = DBContext.CreateExternalDBContext(connection, transaction))
            {

                GroupDetails group = null;
                if (groupId == null)
                {
                    if (groupDetails == null)
                        throw new ArgumentException("groupId or groupDetails is required parameter");
                }
                if (groupId != null && groupDetails != null)
                    throw new ArgumentException("Only one of groupId or groupDetails is allowed");

                // With groupId the group is read inside the same context; otherwise the supplied
                // details are trusted as given.
                if (groupId != null)
                    group = Manager.GetGroupDetailsById((int)groupId, context.Connection, context.Transaction);
                else if (groupDetails != null)
                    group = groupDetails;

                bool isRoot = IsRoot();
                bool isTenantAdmin = IsTenantAdmin(authorizingUser);

                // A user who is neither root nor tenant admin may act only on a group they own.
                if (!isTenantAdmin && !isRoot)
                {
                    if (group.OwnerUserId != authorizingUser.Id.Value) //authorizing user
                        throw new NotAuthorizedException("Authorized user is not owner of the group.");
                }


                // A tenant admin who is not root is limited to groups in their own tenant;
                // ownership is not checked for them.
                if (isTenantAdmin && !isRoot)
                {
                    if (authorizingUser.TenantId != group.TenantId) //authorizing user
                        throw new NotAuthorizedException("User can be added to the group that is on user's tenant");
                }
                else if (isRoot)
                {
                    //root can manage any group on any tenant
                    if (authorizingUser.TenantId != group.TenantId && group.TenantId != 0)
                        throw new NotAuthorizedException("Root administrator cannot involve users from another tenant to a tenant group");


                    // For adds or removes, root is further blocked on tenant-0 groups, predefined
                    // groups and the tenant admin group. For example, root on tenant 5 adding to a
                    // tenant-0 group passes the check above but fails here.
                    if (isRemove.GetValueOrDefault() || isAdd.GetValueOrDefault())
                    {
                        if (group.TenantId == 0)
                            throw new NotAuthorizedException("SaaS Tenant has no Group that can be removed or added members");
                        if (group.Predefined)
                            throw new NotAuthorizedException("Pre-defined Tenant Group can not be removed or added members");
                        if (group.Name == PrincipalInfo.TenantAdminGroupFqdn(group.TenantId.GetValueOrDefault()))
                            throw new NotAuthorizedException("Tenant Administrator group can not be removed or added members");
                    }
                }

                // Explicit id arrays take precedence and are used exactly as given when either is
                // non-null; only when both are null is the members list split by PrincipalType
                // into user ids and group ids.
                int[] membersIDsForDelete = null, membersGroupsIDsForDelete = null;

                if (membersIDs != null)
                {
                    membersIDsForDelete = membersIDs;
                    membersGroupsIDsForDelete = membersGroupsIDs;
                }
                else if (membersGroupsIDs != null)
                {
                    membersIDsForDelete = membersIDs;
                    membersGroupsIDsForDelete = membersGroupsIDs;
                }
                else if (members != null)
                {
                    membersIDsForDelete = members.Where(m => m.PrincipalType == PrincipalType.User).Select(s => s.Id).ToArray();
                    membersGroupsIDsForDelete = members.Where(m => m.PrincipalType == PrincipalType.Group).Select(s => s.Id).ToArray();
                }


                // The member checks run only if at least one id is present; null or empty lists
                // end the method after the role checks.
                if ((membersIDsForDelete != null && membersIDsForDelete.Count() > 0) || (membersGroupsIDsForDelete != null && membersGroupsIDsForDelete.Count() > 0))
                {
                    // The tenant admin user is found by the group's own name, and the check looks
                    // only at user ids, so listing that user in a removal from the tenant admin
                    // group is refused.
                    if (checkTenantAdminGroup.GetValueOrDefault())
                    {
                        if (group.Name == PrincipalInfo.TenantAdminGroupFqdn(group.TenantId.GetValueOrDefault()))
                        {
                            var tenantAdminUser = Manager.GetUserByName(group.Name, context.Connection, context.Transaction);
                            if (membersIDsForDelete != null && membersIDsForDelete.Contains(tenantAdminUser.Id))
                                throw new NotAuthorizedException("It is not possible to delete tenant administrator from its tenant administrator group");
                        }
                    }

                    //Check if new member is from other tenant
                    string groupsForRemove = string.Empty, usersForRemove = string.Empty;

                    // Tenant-0 groups skip the cross-tenant check. When a member from another
                    // tenant is found, the group names are collected into groupsForRemove for the
                    // error message.
                    if (group.TenantId != 0 && UserModule.GetServices().MemberWithDifferentTenantExists(authorizingUser, membersIDsForDelete, membersGroupsIDsForDelete, context.Connection, context.Transaction))
                    {
                        UserModule.instance().manager().GetListOfInvalidMembers(authorizingUser, membersIDsForDelete, membersGroupsIDsForDelete, true, out groupsForRemove, false, out usersForRemove, context.Connection, context.Transaction);
                        throw new InvalidOperationException("Current user: '" + authorizingUser.Name + "' can not add member(s) to group that is not of same tenant as appropriate group: '" + group.DisplayName + "'. List of group(s) from other tenant:" + groupsForRemove + ". Please remove them.");
                    }

                    // All ids must refer to existing principals; otherwise the invalid users are
                    // collected into usersForRemove and reported.
                    if (!UserModule.GetServices().AllMembersExists(membersIDsForDelete, membersGroupsIDsForDelete, context.Connection, context.Transaction))
                    {
                        UserModule.instance().manager().GetListOfInvalidMembers(authorizingUser, membersIDsForDelete, membersGroupsIDsForDelete, false, out groupsForRemove, true, out usersForRemove, context.Connection, context.Transaction);
                        throw new InvalidOperationException("List of " + usersForRemove + " can not be added because of invalid user(s).");
                    }
                }

            }
        }

        /// <summary>
        /// Turns a two-part id starting with "A." or "F." into a three-part id by inserting the
        /// tenant's standard hierarchy id. For example, "F.12" is treated as a business site
        /// because 12 is not negative and becomes "F.&lt;business hierarchy id&gt;.12", while
        /// "A.-3" uses the administration site's id. Null, empty, other prefixes or more than one
        /// dot are returned unchanged, and a non-numeric second part makes Convert.ToInt32 throw.
        /// </summary>
        private string NormalizeAcl(string entityId)
        {
            if (!(string.IsNullOrEmpty(entityId)))
                if ((entityId.Count(c => c == '.') == 1) && (entityId.StartsWith("A.") || entityId.StartsWith("F.")))
                {
                    string[] aclSplit = entityId.Split('.');
                    int realEntityId = Convert.ToInt32(aclSplit[1]);
                    HierarchySiteType siteType = (realEntityId < 0) ? HierarchySiteType.AdministrationSite : HierarchySiteType.BusinessSite;
                    int tenantStdHierarchyId = GetStandardHierarchyId(siteType);
                    entityId = string.Format("{0}.{1}.{2}", aclSplit[0], tenantStdHierarchyId, realEntityId);
                }
            return entityId;
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void CancelWorkflowProcess(int processId)
        {
            throw new NotImplementedException("Please update your NORNENIA dlls!");
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool IsTaskAssignedToUser(int userId, int taskId, string wfInternalId)
        {
            throw new NotImplementedException("Please update your NORNENIA dlls!");
        }
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public List<string> WorflowListVisibleFields(string wfInternalId)
        {
            throw new NotImplementedException("Please update your NORNENIA dlls!");
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public int WorflowStart(string wfInternalId, List<NameValue> workflowProperties, List<string> documents, List<NameValue> documentProperties, string extendedProperties, string masterItemUri)
        {
            throw new NotImplementedException("Please update your NORNENIA dlls!");
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public List<NameId<string>> WorkflowListForUser()
        {
            throw new NotImplementedException("Please update your NORNENIA dlls!");
        }

        /// <summary>
        /// Rebuilt from all hierarchies while _reloadSiteItems is set, then served from
        /// _allSiteItems. Keys are tenant ids; Unity hierarchies are left out.
        /// </summary>
        public static Dictionary<int, List<SiteItem>> AllSiteItems
        {
            get
            {
                if (_reloadSiteItems)
                {
                    List<SiteItem> common = new List<SiteItem>();
                    Dictionary<int, List<SiteItem>> allSites = new Dictionary<int, List<SiteItem>>();

                    foreach (HierarchyCommon.HierarchyInfo h in HierarchyModule.HierarchyModule.GetServices().GetAllHierarchies())
                    {
                        if (h.siteType != HierarchySiteType.Unity)
                        {
                            // The key is created before the tenant-0 test, so tenant 0 also gets
                            // an entry whenever it has a non-Unity site.
                            if (!allSites.ContainsKey(h.tenantId))
                                allSites[h.tenantId] = new List<SiteItem>();

                            string rootUrl = new ItemURI(h.hierarchyID).ShortRootUrl;
                            SiteItem si = new SiteItem(h.hierarchyName, rootUrl, h.siteType, h.hierarchyID);
                            //Process site is a site type in server, but it should be shown as business site in client only
                            if (h.hierarchyType == HierarchyCommon.HierarchyType.process)
                                si.SiteType = HierarchySiteType.BusinessSite;
                            // Tenant-0 sites are held back in common and appended to every
                            // tenant's list after the loop, so each tenant sees them after its own
                            // sites, and tenant 0's list holds only them.
                            if (h.tenantId == 0) //saas tenant
                                common.Add(si);
                            else allSites[h.tenantId].Add(si);
                        }
                    }
                    foreach (var v in allSites.Values) //common include to site items per tenant
                        v.AddRange(common);

                    // The new dictionary replaces the old one in a single assignment before the
                    // flag is cleared, so a failure while building leaves the old cache in place
                    // and the flag still set.
                    _allSiteItems = allSites;
                    _reloadSiteItems = false;
                }
                return _allSiteItems;
            }
        }


        /// <summary>
        /// Uses the caller's tenant, so two users on different tenants get different site lists
        /// from the same shared cache.
        /// </summary>
        public List<SiteItem> SiteItems { get { return AllSiteItems.Get(CurrentNorneniaUser.TenantId); } }

        public List<SiteItem> GetSiteItems(int tenantId)
        {
            return AllSiteItems.Get(tenantId);
        }

        public Dictionary<int, string> GetFolderTableNames(int tenantId)
        {
            return AllFolderTableNames.Get(tenantId);
        }

        public Dictionary<int, Dictionary<HierarchySiteType, int>> AllStandardHierarchyIds { get { return StandardHierarchyIdsOfAllTenants; } }

        public Dictionary<HierarchySiteType, int> StandardHierarchyIds { get { return AllStandardHierarchyIds.Get(CurrentNorneniaUser.TenantId); } }

        /// <summary>
        /// Maps tenant id to a dictionary of site id to the full table name of that site's root
        /// folder repository. It reads AllSiteItems, so a pending site reload happens first.
        /// </summary>
        public static Dictionary<int, Dictionary<int, string>> AllFolderTableNames
        {
            get
            {
                if (_reloadFolderTableNames)
                {
                    var newNamesForAllTenants = new Dictionary<int, Dictionary<int, string>>();
                    foreach (var tenantSites in AllSiteItems)
                    {
                        var tenantNames = new Dictionary<int, string>();
                        foreach (var siteId in tenantSites.Value.Where(s => s.SiteType != HierarchySiteType.Unity).Select(v => v.SiteId))
                        {
                            var datas = HierarchyModule.HierarchyModule.GetServices().GetRootHierarchyLevel(siteId);
                            var cats = datas.FolderLevel;
                            // A site with no root folder level is logged and left out rather than
                            // stopping the rebuild.
                            if (cats == null)
                            {
                                _log.WarnFormat("No root node at {0} for site", siteId);
                                continue;
                            }

                            tenantNames[siteId] = cats.FolderLevel.Repository.fullTableName;
                        }
                        // Every tenant in the site cache gets an entry, even if none of its sites
                        // resolved to a table name.
                        newNamesForAllTenants[tenantSites.Key] = tenantNames;
                    }
                    // As with the site cache, the new map is assigned whole and the flag cleared
                    // only after every tenant has been processed.
                    _allFolderTableNames = newNamesForAllTenants;
                    _reloadFolderTableNames = false;
                }
                return _allFolderTableNames;
            }
        }
    }
}
