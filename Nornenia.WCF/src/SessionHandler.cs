using System;
using System.Collections.Generic;
using System.Linq;
using HierarchyCommon;
using Nornenia.API;

namespace Nornenia.WCF
{
    /// <summary>The user of an admin API session (tenant, id, name).</summary>
    public partial class SessionUserInfo
    {
        public int TenantId { get; set; }
        public int UserId { get; set; }
        public string UserName { get; set; }
        public NorneniaUser User { get; set; }

        public static SessionUserInfo Of(NorneniaUser user)
        {
            return new SessionUserInfo { TenantId = user.TenantId, UserId = user.Id.Value, UserName = user.Name, User = user };
        }
    }

    /// <summary>
    /// The users of the admin API sessions. The service authenticates every call itself
    /// (AuthHelper: Windows identity or bearer token), so a session is the calling user; the
    /// session id only names it in messages.
    /// </summary>
    public static partial class SessionHandler
    {
        /// <summary>A copy of the session's user data; throws when the call has no authenticated user.</summary>
        public static SessionUserInfo GetUserDetailsClone(string sessionId)
        {
            NorneniaUser user = new AuthHelper().GetCurrentNorneniaUser(null);
            if (user == null)
            {
                throw new POptiAppsException(POptiAppsErrorCodes.UNAUTHORIZED, $"No user for session {sessionId}");
            }
            return SessionUserInfo.Of(user);
        }
    }

    /// <summary>The hierarchies a session user may administer: those of the user's tenant and of the system tenant.</summary>
    public partial class AccessMgr
    {
        private readonly SessionUserInfo _user;

        public AccessMgr(SessionUserInfo user)
        {
            _user = user ?? throw new ArgumentNullException(nameof(user));
        }

        public void GetHierarchies(out List<HierarchyInfo> hierarchies)
        {
            hierarchies = HierarchyModule.HierarchyModule.GetServices().GetAllHierarchies()
                .Where(h => h.tenantId == _user.TenantId || h.tenantId == workplace.AccessControlCommon.Tenant.SystemTenantId)
                .ToList();
        }
    }

    /// <summary>Field restrictions of the admin API: which repository fields a user may see in a hierarchy.</summary>
    public static partial class HierarchyFieldAccess
    {
        /// <summary>
        /// Removes the fields the user may not see. Field rights come from the field's ACL
        /// (AclID); fields without an ACL are visible to everyone, root sees all.
        /// </summary>
        public static void GetRestrictedFields(SessionUserInfo userInfo, int categoryID, int userID, List<AbstractRepositoryField> fields)
        {
            if (fields == null || userInfo?.User == null || workplace.server.usermodule.Manager.IsRootWithCache(userID))
            {
                return;
            }
            fields.RemoveAll(f => f.AclID > 0
                && !workplace.AccessControlModule.SecurityManager.IsAclRightAllowed(userInfo.User, f.AclID, Nornenia.Security.DocumentAcl.Read));
        }
    }
}
