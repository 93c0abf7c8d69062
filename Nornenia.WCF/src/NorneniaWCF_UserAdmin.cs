/*
 * Provides the service's user and group administration operations. Each public operation reads the
 * caller from CurrentNorneniaUser, checks root or tenant-admin rights against tenant ids, and then
 * delegates to the user module's manager. Create and update operations do not return the object
 * passed in; they return a copy read back from the store after the write. Membership changes run
 * checkTenantIds first and clear the user-info and security caches only when the manager reports
 * at least one change. Two private helpers attach local login info to user details as
 * ExternalInfo, log at debug level and rethrow any lookup error.
 */
using log4net;
using Nornenia.API;
using Nornenia.DB; using static Nornenia.DB.DBAccess;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Nornenia.WCF
{
    public partial class NorneniaWCF : INorneniaWCF, INorneniaWCFinternal
    {
        /// <summary>
        /// Fetches login infos for all users in one call, then matches each returned info back to
        /// its UserDetails by Id.
        /// </summary>
        private void enrichWithUserAccountInfo(List<UserDetails> users)
        {
            // A null list gives an empty id array, so the lookup still runs, with zero ids.
            int[] userIds = users?.Select(a => a.Id).ToArray() ?? new int[0];

            List<UserLocalLoginInfo> userLoginInfos = null;
            try
            {
                if (_log.IsDebugEnabled) _log.Debug($"START UsersModule.manager().GetUserLocalLoginInfos(['users': {users?.Count}])");
                userLoginInfos = workplace.server.usermodule.UserModule.instance().manager().GetUserLocalLoginInfos(userIds);
            }
            catch (Exception ex)
            {
                // The error is logged at debug level only and then rethrown unchanged, so the
                // caller sees the original exception and stack.
                _log.Debug($"ERROR: timing of UsersModule.manager().GetUserLocalLoginInfos(['users': {users?.Count}]) - error: '{ex}'");
                throw;
            }
            // A null result is treated as empty, which leaves every user's ExternalInfo as it was.
            foreach (var userAccount in userLoginInfos ?? new List<UserLocalLoginInfo>())
            {
                // Single needs exactly one user with this id. A duplicate id in the input list, or
                // a returned id that is not in the list, throws InvalidOperationException. Users
                // for whom no info was returned keep their previous ExternalInfo.
                var userDetail = users.Single(ud => ud.Id == userAccount.UserId);
                if (_log.IsDebugEnabled)
                {
                    if (null == userAccount)
                    {
                        _log.Debug($"EnrichUserDetailsWithLocalLoginInfoToFullName userDetail: '{userDetail.FullName}', Id: {userDetail.Id}");
                    }
                    else
                    {
                        _log.Debug($"EnrichUserDetailsWithLocalLoginInfo userDetail: '{userDetail.FullName}', Id: {userDetail.Id}"
                            + $" EmailConfirmed: {userAccount.EmailConfirmed}"
                            + $" LockoutEnabled: {userAccount.LockoutEnabled}"
                            + $" LockoutEnd: {userAccount.LockoutEnd}"
                            + $" AccessFailedCount: {userAccount.AccessFailedCount}"
                            + $" CreationDate: {userAccount.CreationDate}");
                    }
                }
                userDetail.ExternalInfo = userAccount;
            }
        }

        /// <summary>
        /// Unlike the list overload, this one assigns whatever the lookup returns, including null.
        /// A user without local login info therefore ends with ExternalInfo set to null. If the
        /// lookup throws, ExternalInfo is left unchanged.
        /// </summary>
        private void enrichWithUserAccountInfo(UserDetails userDetails)
        {
            try
            {
                if (_log.IsDebugEnabled) _log.Debug($"START UserModule.manager().GetUserLocalLoginInfo(['user': '{userDetails.FullName}', Id: {userDetails.Id}])");
                var userAccount = workplace.server.usermodule.UserModule.instance().manager().GetUserLocalLoginInfo(userDetails.Id);
                if (_log.IsDebugEnabled)
                {
                    if (null == userAccount)
                    {
                        _log.Debug($"EnrichUserDetailsWithLocalLoginInfoToFullName userDetail: '{userDetails.FullName}', Id: {userDetails.Id}");
                    }
                    else
                    {
                        _log.Debug($"EnrichUserDetailsWithLocalLoginInfo userDetail: '{userDetails.FullName}', Id: {userDetails.Id}"
                            + $" EmailConfirmed: {userAccount.EmailConfirmed}"
                            + $" LockoutEnabled: {userAccount.LockoutEnabled}"
                            + $" LockoutEnd: {userAccount.LockoutEnd}"
                            + $" AccessFailedCount: {userAccount.AccessFailedCount}"
                            + $" CreationDate: {userAccount.CreationDate}");
                    }
                }
                userDetails.ExternalInfo = userAccount;
            }
            catch (Exception ex)
            {
                _log.Debug($"ERROR: timing of UserModule.manager().GetUserLocalLoginInfo(['user': '{userDetails.FullName}', Id: {userDetails.Id}]) - error: '{ex}'");
                throw;
            }
        }

        [System.ServiceModel.OperationBehavior(Impersonation = System.ServiceModel.ImpersonationOption.Allowed)]
        public UserDetails UserAdminCreateUser(UserDetails newUser)
        {
            // The parameter name passed to the exception is "obj", not "newUser".
            if (null == newUser)
            {
                throw new ArgumentNullException("obj");
            }
            var norneniaUser = CurrentNorneniaUser;
            // Only root may create users, whatever tenant the new user is in.
            if (!IsRoot(norneniaUser))
            {
                throw new NotAuthorizedException("Nicht autorisiert, einen Benutzer anzulegen");
            }
            // Passing null connection and transaction lets the manager open its own.
            return CreateUser(newUser, null, null);
        }

        /// <summary>
        /// Creates the user through the manager and reads it back by the new id. The same
        /// connection and transaction are used for both steps, so the read-back runs inside the
        /// caller's transaction when one is given.
        /// </summary>
        public static UserDetails CreateUser(UserDetails newUser, NorneniaDBConnection connection = null, IDbTransaction transaction = null)
        {
            var newUserId = workplace.server.usermodule.UserModule.instance().manager().CreateUser(newUser, connection, transaction);
            return GetUser(newUserId, newUser.TenantId, connection, transaction);
        }

        /// <summary>
        /// Searches all users of the optional tenant with an empty pattern, then picks the one with
        /// this id. Returns null when none matches; SingleOrDefault throws if more than one result
        /// has the id.
        /// </summary>
        public static UserDetails GetUser(int userId, int? optionalTenantId = null, NorneniaDBConnection connection = null, IDbTransaction transaction = null)
        {
            return workplace.server.usermodule.Manager.SearchUsersDetails("", true, optionalTenantId, null, null, null, connection, transaction).SingleOrDefault(ud => ud.Id == userId);
        }

        [System.ServiceModel.OperationBehavior(Impersonation = System.ServiceModel.ImpersonationOption.Allowed)]
        public UserDetails UserAdminUpdateUser(UserDetails existingUser)
        {
            if (null == existingUser)
            {
                throw new ArgumentNullException("obj");
            }
            var norneniaUser = CurrentNorneniaUser;
            var isRoot = IsRoot(norneniaUser);
            var storedUser = GetUser(existingUser.Id);
            // When no stored user exists, the submitted tenant stands in for the stored one, so
            // the check then rests on the requested tenant alone.
            var storedTenantId = storedUser?.TenantId ?? existingUser.TenantId;
            // Root is required if either the submitted or the stored tenant is 0, so moving a user
            // into or out of tenant 0 needs root. Otherwise a tenant admin must match both
            // tenants. For example, an admin of tenant 5 editing a user stored in 5 but submitted
            // with tenant 7 is rejected.
            if (existingUser.TenantId == 0 || storedTenantId == 0)
            {
                if (!IsRoot(norneniaUser))
                {
                    throw new NotAuthorizedException("Nur der Root darf einen Benutzer mit tenantId==0 ändern");
                }
            }
            else
            {
                if (!IsTenantAdmin(norneniaUser))
                {
                    throw new NotAuthorizedException("Nur ein Mandant-Admin darf einen Benutzer anlegen");
                }
                else
                {
                    if (norneniaUser.TenantId != existingUser.TenantId || norneniaUser.TenantId != storedTenantId)
                    {
                        throw new NotAuthorizedException("Der Mandant-Admin darf nur einen Benutzer seines Mandanten ändern");
                    }
                }
            }
            var result = workplace.server.usermodule.UserModule.instance().manager().UpdateUser(existingUser);
            // Rereads the updated user, filtered by the submitted tenant and id. Returns null if
            // the user is not found there.
            return workplace.server.usermodule.Manager.SearchUsersDetails("", true, existingUser.TenantId, new int[] { existingUser.Id }, null, null, null, null).SingleOrDefault(ud => ud.Id == existingUser.Id);
        }

        [System.ServiceModel.OperationBehavior(Impersonation = System.ServiceModel.ImpersonationOption.Allowed)]
        public GroupDetails UserAdminCreateGroup2(GroupDetails newGroup)
        {
            if (null == newGroup)
            {
                throw new ArgumentNullException("obj");
            }
            var norneniaUser = CurrentNorneniaUser;
            var isRoot = IsRoot(norneniaUser);
            // An OwnerUserId of 0 means no owner was given.
            bool ownerIdIsSpecified = (newGroup.OwnerUserId != 0);
            // Tenant 0 groups need root. In any other tenant, a caller who is not a tenant admin
            // may only create groups owned by themselves. For example, caller id 12 in tenant 3
            // submits a group for tenant 3 with owner 0: the owner becomes 12 and the request
            // passes. The same request for tenant 4 is rejected.
            if (newGroup.TenantId == 0)
            {
                if (!IsRoot(norneniaUser))
                {
                    throw new NotAuthorizedException("Nur der Root darf einen Benutzer mit tenantId==0 anlegen");
                }
            }
            else
            {
                if (!IsTenantAdmin(norneniaUser))
                {
                    if (ownerIdIsSpecified && newGroup.OwnerUserId != norneniaUser.Id)
                    {
                        throw new NotAuthorizedException("Ein Nutzer ohne Mandant-Admin-Rechte darf keine Gruppe für eine andere userId anlegen");
                    }
                    if (!ownerIdIsSpecified)
                    {
                        // .Value throws if the caller's Id is null.
                        newGroup.OwnerUserId = norneniaUser.Id.Value;
                    }
                    if (newGroup.OwnerUserId != norneniaUser.Id)
                    {
                        throw new NotAuthorizedException("Der Eigner der neuangelegten Gruppe muss der angemeldete Nutzer sein.");
                    }
                }
                // This check also applies to tenant admins, so no one but root can create a group
                // outside their own tenant.
                if (norneniaUser.TenantId != newGroup.TenantId)
                {
                    throw new NotAuthorizedException("Der Mandant-Admin darf nur eine neue Gruppe für seinen Mandanten anlegen");
                }
            }
            var cachableNewGroup = workplace.server.usermodule.UserModule.instance().manager().AddGroupWithMembers(norneniaUser, newGroup, null, null, null);
            // A search by name may return several groups, so the result is narrowed to the id the
            // manager returned. Returns null if that group is not found.
            return workplace.server.usermodule.Manager.SearchGroupsDetails(newGroup.Name, true, newGroup.TenantId, null, null, null, null).SingleOrDefault(gd => gd.Id == cachableNewGroup);
        }

        [System.ServiceModel.OperationBehavior(Impersonation = System.ServiceModel.ImpersonationOption.Allowed)]
        public List<GroupInfo> UserAdminSearchPrivateGroups(string searchPattern)
        {
            var norneniaUser = CurrentNorneniaUser;
            // Passes the caller and 0 to the manager and returns its result directly; no tenant
            // check runs here.
            return workplace.server.usermodule.UserModule.instance().manager().SearchGroups_old(searchPattern, norneniaUser, 0);
        }

        [System.ServiceModel.OperationBehavior(Impersonation = System.ServiceModel.ImpersonationOption.Allowed)]
        public int UserAdminAddMembers(PrincipalInfo group, List<PrincipalInfo> members)
        {
            // Null or empty members return 0 before the caller is resolved, so no authorization
            // check runs in that case.
            if (members == null || members.Count == 0)
            {
                return 0;
            }
            var norneniaUser = CurrentNorneniaUser;
            // The manager call only runs if checkTenantIds returns without throwing.
            checkTenantIds(norneniaUser, group.Id, null, null, null, null, members, null, null, null, null);
            var result = workplace.server.usermodule.UserModule.instance().manager().UserAdminAddMembers(norneniaUser, group, members);
            // Both caches are cleared only after a real change, so cached membership and security
            // data do not go stale.
            if (result > 0)
            {
                workplace.server.usermodule.Manager.CacheClearUserInfos();
                workplace.AccessControlModule.SecurityManager.CacheClearSecurity();
            }
            return result;
        }

        [System.ServiceModel.OperationBehavior(Impersonation = System.ServiceModel.ImpersonationOption.Allowed)]
        public int UserAdminRemoveMembers(PrincipalInfo group, List<PrincipalInfo> members)
        {
            if (members == null || members.Count == 0)
            {
                return 0;
            }
            var norneniaUser = CurrentNorneniaUser;
            // This call differs from the add path only in passing true in the sixth argument.
            checkTenantIds(norneniaUser, group.Id, null, null, null, true, members, null, null, null, null);
            var result = workplace.server.usermodule.UserModule.instance().manager().UserAdminRemoveMembers(norneniaUser, group, members);
            if (result > 0)
            {
                workplace.server.usermodule.Manager.CacheClearUserInfos();
                workplace.AccessControlModule.SecurityManager.CacheClearSecurity();
            }
            return result;
        }

        /// <summary>
        /// Loads every requested user first and then checks them. For a caller who is not root, a
        /// single user from another nonzero tenant rejects the whole request; the list is not
        /// filtered. Users in tenant 0 can be seen by every caller.
        /// </summary>
        public List<UserDetails> UserAdminGetUserDetails(List<int> userIds)
        {
            var norneniaUser = CurrentNorneniaUser;
            var isRoot = IsRoot(norneniaUser);
            var isTenantAdmin = workplace.server.usermodule.Manager.IsTenantAdmin(norneniaUser);
            var userDetails = workplace.server.usermodule.UserModule.GetServices().UserAdminGetUserDetails(userIds);
            foreach (var userDetail in userDetails)
            {
                if (!isRoot)
                {
                    // For example, a caller in tenant 3 may receive users of tenants 0 and 3, but
                    // a user of tenant 4 makes the call throw.
                    if (userDetail.TenantId != 0 && norneniaUser.TenantId != userDetail.TenantId)
                    {
                        throw new NotAuthorizedException(string.Format("Nicht autorisiert, den Benutzer anzulegen, tenantId muss {0} sein", norneniaUser.TenantId));
                    }
                }
            }
            return userDetails;
        }

        /// <summary>
        /// Applies the same rule to groups: a caller who is not root may receive groups of tenant 0
        /// or of their own tenant, and any other group rejects the whole request.
        /// </summary>
        public List<GroupDetails> UserAdminGetGroupDetails(List<int> groupIds)
        {
            var norneniaUser = CurrentNorneniaUser;
            var isRoot = IsRoot(norneniaUser);
            bool isTenantAdmin = workplace.server.usermodule.Manager.IsTenantAdmin(norneniaUser);
            var groupDetails = workplace.server.usermodule.UserModule.GetServices().UserAdminGetGroupDetails(groupIds);
            foreach (var groupDetail in groupDetails)
            {
                if (!isRoot)
                {
                    if (groupDetail.TenantId != 0 && norneniaUser.TenantId != groupDetail.TenantId)
                    {
                        throw new NotAuthorizedException(string.Format("Nicht autorisiert, die Gruppe anzulegen, tenantId muss {0} sein", norneniaUser.TenantId));
                    }
                }
            }
            return groupDetails;
        }
    }
}
