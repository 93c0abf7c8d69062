using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Web;

using Nornenia.API;
using Nornenia.DB; using static Nornenia.DB.DBAccess;
using Nornenia.ADSynchronization;
using workplace.AccessControlCommon;

namespace workplace.server.usermodule
{
    /// <summary>
    /// User module
    /// </summary>
    public class Services : System.MarshalByRefObject
    {
        /// <summary>
        /// The logger is named after the declaring type, so every entry from this service is logged
        /// under that one type name.
        /// </summary>
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);

        public Services()
        {
        }
        #region pfc IPCUserModuleHandler Members

        /// <summary>
        /// Applies to every pending AD update, not to a single user.
        /// </summary>
        public void InvalidateAllAdUpdates()
        {
            UserModule.instance().manager().InvalidateAllAdUpdates();
        }

        public List<UserDetails> UserAdminGetUserDetails(List<int> userIds, NorneniaDBConnection connection = null, IDbTransaction transaction = null)
        {
            log.Info("GetUserDetails");
            var result = new List<UserDetails>();
            // Opens a new connection only when none is passed in. Otherwise it joins the caller's
            // connection and transaction, so these reads see any uncommitted changes the caller
            // has made in that transaction.
            using (var context = wpcommon.ConfigurationFileManager.CreateOrShareConnection(connection, transaction))
            {
                // Output order matches userIds one to one, and duplicate ids give duplicate
                // entries. An empty list returns an empty list, though the context is still
                // created and disposed.
                foreach (int id in userIds)
                    result.Add(Manager.GetUserDetailsById(id, context.Connection, context.Transaction));
            }
            return result;
        }

		/// <summary>
		/// Get details about a group, like a list of all direct members
		/// </summary>
		/// <param name="groupId">The group to query</param>
		/// <param name="connection">Optional db connection to use.</param>
		/// <param name="transaction">Optional db transaction</param>
		/// <returns>GroupDetails that describes the group</returns>
		/// <exception cref="GroupNotFoundException">The group was not found</exception>
		public GroupDetails UserAdminGetGroupDetails(int groupId, NorneniaDBConnection connection = null, IDbTransaction transaction = null)
		{
			log.Info("GetGroupDetails");
			// Delegates to the list overload, so both overloads go through the same
			// shared-connection handling. If the group is missing, the error comes from the list
			// overload; result[0] is only read after it returns.
			var result = UserAdminGetGroupDetails(new List<int> { groupId }, connection, transaction);
			return result[0];
        }

        public List<GroupDetails> UserAdminGetGroupDetails(List<int> groupIds, NorneniaDBConnection connection = null, IDbTransaction transaction = null)
        {
            log.Info("GetGroupDetails");
            var result = new List<GroupDetails>();
            // Every lookup in the loop uses the same shared context, so they all run on one
            // connection and inside the caller's transaction when one is given.
            using (var context = wpcommon.ConfigurationFileManager.CreateOrShareConnection(connection, transaction))
            {
                // Each id is looked up separately and in order, so the result index matches the
                // input index. The first id that fails stops the loop and no partial list is
                // returned.
                foreach (int id in groupIds)
                    result.Add(Manager.GetGroupDetailsById(id, context.Connection, context.Transaction));
            }
            return result;
        }

        /// <summary>
        /// Different tenants is currently not allowed within the same group. This method will check
        /// </summary>
        /// <param name="norneniaUser"></param>
        /// <param name="memberUserIds"></param>
        /// <param name="memberGroupIds"></param>
        /// <param name="connection">Optional db connection to use.</param>
        /// <param name="transaction">Optional db transaction</param>
        /// <returns></returns>
        public bool MemberWithDifferentTenantExists(NorneniaUser norneniaUser, int[] memberUserIds, int[] memberGroupIds, NorneniaDBConnection connection = null, IDbTransaction transaction = null)
        {
            log.Info("MemberWithDifferentTenantExists");
            // The name suggests a tenant check, but this passes the user and the member id arrays
            // to AnyMemberExists. Its result is returned unchanged.
            return UserModule.instance().manager().AnyMemberExists(norneniaUser, memberUserIds, memberGroupIds, connection, transaction);
        }

        /// <summary>
        /// Check if the given user and group ids exists. Will return false if at least one of the id's does not exist.
        /// </summary>
        /// <param name="memberUserIds"></param>
        /// <param name="memberGroupIds"></param>
        /// <param name="connection">Optional db connection to use.</param>
        /// <param name="transaction">Optional db transaction</param>
        /// <returns></returns>
        public bool AllMembersExists(int[] memberUserIds, int[] memberGroupIds, NorneniaDBConnection connection = null, IDbTransaction transaction = null)
        {
            log.Info("AllMembersExists");
            // Returns false if even one of the given user or group ids does not exist.
            return UserModule.instance().manager().AllMembersExist(memberUserIds, memberGroupIds, connection, transaction);
        }

		/// <summary>
		/// Get information about a user. Will return null if not found.
		/// </summary>
		/// <param name="userID"></param>
		/// <returns></returns>
        public NorneniaUser GetNorneniaUser(int userID)
        {
            // Passing null as the name and null as the email leaves the numeric id as the only
            // search key given.
            return Manager.GetNorneniaUser(null, userID, null, null);
        }
		/// <summary>
		/// Get information about a user. Will return null if not found.
		/// </summary>
		/// <param name="userName"></param>
		/// <returns></returns>
		public NorneniaUser GetNorneniaUser(string userName)
        {
            // Passing 0 as the id and null as the email leaves the name as the only key given. The
            // same call is also used by GetNorneniaUserOptionalDomain.
            return Manager.GetNorneniaUser(userName, 0, null, null);
        }
		/// <summary>
		/// Get information about a user. Will return null if not found.
		/// </summary>
		/// <param name="userEmail"></param>
		/// <returns></returns>
		public NorneniaUser GetNorneniaUserByEmail(string userEmail)
        {
            // Passing null as the name and 0 as the id leaves the email as the only key given.
            return Manager.GetNorneniaUser(null, 0, null, userEmail);
        }
		/// <summary>
		/// Get information about a user. Will return null if not found.
		/// </summary>
		/// <param name="userNameWithOrWithoutDomain"></param>
		/// <returns></returns>
		public NorneniaUser GetNorneniaUserOptionalDomain(string userNameWithOrWithoutDomain)
        {
            // Makes the same call as GetNorneniaUser(string), so a name with a domain and a name
            // without one both go through the same lookup.
            return Manager.GetNorneniaUser(userNameWithOrWithoutDomain, 0, null, null);
        }

		/// <summary>
		/// Get information about a user. Will return null if not found.
		/// </summary>
		/// <param name="userNameWithDomain"></param>
		/// <returns></returns>
		public NorneniaUser GetNorneniaUserByNameWithDomain(string userNameWithDomain)
        {
            return UserModule.instance().manager().GetNorneniaUserByNameWithDomain(userNameWithDomain);
        }

		/// <summary>
		/// Get information about a user
		/// </summary>
		/// <param name="userID"></param>
		/// <param name="FieldName">Valid values are ( ID,Name,Description,AccessLevel,State,FirstName,LastName,Password,Local,Modified,LastLogin,Tenant,LDAPPath,LDAPCustomCode1,LDAPCustomCode2,Email,TelephoneNumber,Mobile,Fax,Title,Country,Company,Facility,Street,PostOfficeBox,City,State_,PostalCode,RoomNumber,JobTitle,Department,Office,Assistant,Notes,GUID)</param>
		/// <returns></returns>
        public object GetUserFieldByID(int UserID, string FieldName)
        {
            return UserModule.instance().manager().GetUserFieldByID(UserID, FieldName);
        }

        public SynchSource Synchsource
        {
            get
            {
                return UserModule.instance().manager().Synchsource;
            }
        }

        public void ping()
        {
            log.Info("Pinging app server...");
        }

        public UserGroupList GetAssignedGroups(NorneniaUserId userid)
		{
			// Reads userid.Value, so the NorneniaUserId wrapper must not be null.
			return UserModule.instance().manager().GetAssignedGroups(userid.Value);
		}

		public UserGroupList GetAssignedGroups(int userid)
		{
			return UserModule.instance().manager().GetAssignedGroups(userid);
		}

        public UserGroupList GetGroupMembers(int groupID)
        {
            log.Debug("GetGroupMembers: "+groupID.ToString());
            return UserModule.instance().manager().GetGroupMembers(groupID);
            
        }

        public UserGroupList GetAllGroupMembers(int groupID)
        {
            log.Debug("GetAllGroupMembers: " + groupID.ToString());

            return UserModule.instance().manager().GetAllGroupMembers(groupID);
        }

        public List<UserDetails> GetAllGroupUserMembers(int groupID)
        {
            log.Debug("GetAllGroupUserMembers: " + groupID.ToString());

            return UserModule.instance().manager().GetAllGroupUserMembers(groupID);
        }

        public UserGroupList GetAssignedGroupsToGroups(int groupID)
        {
            log.Info("GetAssignedGroupsToGroups: " + groupID.ToString());

            return UserModule.instance().manager().GetAssignedGroupsToGroups(groupID);
        }

        public UserGroupList FindUsersAndGroups(string searchstring, int maxRecordCount, bool findgroups, bool findusers, bool includeNorneniaWorld)
        {
            log.Info("FindUsersAndGroups");
            return UserModule.instance().manager().FindUsersAndGroups(searchstring, maxRecordCount, findgroups, findusers, includeNorneniaWorld);
        }

        public bool IsSynchronizationRunning
        {
            // Always reports false here, whatever the manager is doing.
            get { return false; }
        }
        #endregion

        public string FullName(int userId)
        {
            // Calls ToString on the field value directly. If the lookup returns null, this throws
            // a NullReferenceException rather than returning an empty name.
            return UserModule.instance().manager().GetUserFieldByID(userId, "fullname").ToString();
        }


        #region Obsoletes

        public UserGroup GetGroupInfo(int groupID)
        {
			log.Info("GetGroupInfo: " + groupID.ToString());
			return UserModule.instance().manager().GetGroupInfo(groupID);
		}

        /// <summary>
        /// Update user info
        /// Only used by ixvavik parts
        /// </summary>
        [Obsolete("only used by obsolete ASPX - remove?", true)]
        public void UpdateUser(UserGroup user)
        {
            // Removed the user from the cache when any user updates are made. To be safe the user is removed. The next time the user is retrived it will be fetched from the database.
            if (HttpContext.Current != null)
            {
                // Removes the cache entry keyed by the user name, so the next read loads the user
                // from the database again. This only happens when there is a current HTTP request.
                HttpContext.Current.Cache.Remove(user.userGroupName);
            }
            log.Info("UpdateUser: " + user.fullName + ", user: " + user.userGroupName + ", state: ");
            UserModule.instance().manager().UpdateUser(user);
        }

        /// <summary>
        /// Update group info
        /// Only used by ixvavik parts
        /// </summary>
        [Obsolete("only used by obsolete ASPX - remove?", true)]
        public void UpdateGroup(UserGroup group)
        {
            log.Info("UpdateGroup: " + group.userGroupName);
            var res = UserModule.instance().manager().UpdateGroup(group);
        }

        public List<UserGroup> ListUsersGroups(int tenantId, string pattern, SearchUserType type, int userId, int pageSize, int pageNumber)
        {
            return UserModule.instance().manager().ListUsersGroups(tenantId, pattern, type, userId, pageSize, pageNumber);
        }

        /// <summary>
        /// Get all taxonomy nodes
        /// </summary>
        /// <returns></returns>
        public DataTable GetAllDepartmentsTable()
        {
            log.Debug("GetAllDepartmentsTable");
            // The method is named for departments, but it returns the tenants table.
            return UserModule.instance().manager().GetAllTenantsTable();
        }

		/// <summary>
		/// Get all tenant nodes
		/// </summary>
		/// <param name="connection">Optional db connection to use.</param>
		/// <param name="transaction">Optional db transaction</param>
        /// <returns></returns>
		public TenantList GetAllTenants(NorneniaDBConnection connection = null, IDbTransaction transaction = null)
        {
            log.Debug("GetAllTenants");
            return UserModule.instance().manager().GetAllTenants(connection: connection, transaction: transaction);
        }

		/// <summary>
		/// Find tenant by name
		/// </summary>
		/// <param name="name">Tenant name</param>
		/// <param name="connection">Optional db connection to use.</param>
		/// <param name="transaction">Optional db transaction</param>
		/// <returns></returns>
		public Tenant FindTenant(string name, NorneniaDBConnection connection = null, IDbTransaction transaction = null)
		{
			log.Info("FindTenant: " + name);
			// Passing false with a null id means the lookup is by name only.
			return UserModule.instance().manager().GetOrFindTenant(false, null, name, connection, transaction);
		}

        /// <summary>
        /// Get tenant for a tenant id
        /// </summary>
        /// <param name="tenantId"></param>
		/// <param name="connection">Optional db connection to use.</param>
		/// <param name="transaction">Optional db transaction</param>
		/// <returns></returns>
		public Tenant GetTenant(int tenantId, NorneniaDBConnection connection = null, IDbTransaction transaction = null)
		{
			log.Info("GetTenant: " + tenantId);
			// Passing true with a null name means the lookup is by id only.
			return UserModule.instance().manager().GetOrFindTenant(true, tenantId, null, connection, transaction);
		}

        public UserGroup GetGroupInfo(string groupName)
        {
			log.Info("GetGroupInfo: " + groupName);
			return UserModule.instance().manager().GetGroupInfo(groupName);
        }

		/// <summary>
		/// Used by PGM Server plugin
		/// </summary>
		/// <param name="hierarchyID"></param>
		/// <returns></returns>
        public Tenant GetDepartmentForHierarchy(int hierarchyID)
        {
			log.Info("GetDepartmentForHierarchy: " + hierarchyID.ToString());
			return UserModule.instance().manager().GetDepartmentForHierarchy(hierarchyID);
        }

		/// <summary>
		/// Used by PGM Server plugin
		/// Get tenant for a repository item
		/// </summary>
		/// <param name="repositoryID"></param>
		/// <returns></returns>
		public Tenant GetDepartmentForRepositoryItem(int repositoryID)
        {
			log.Info("GetDepartmentForRepositoryItem: " + repositoryID.ToString());
			return UserModule.instance().manager().GetDepartmentForRepositoryItem(repositoryID);
        }

        public DataSet GetAllNorneniaUsers()
        {
            var dataset = UserModule.instance().manager().GetAllNorneniaUsers();
            // Reads Tables[0] before returning, so a DataSet with no tables throws here.
            log.Info("GetAllNorneniaUsers(): nr of rows: " + dataset.Tables[0].Rows.Count.ToString() + ". Obsolete - used by reportmodule");
            return dataset;
        }

        public DataSet GetAllNorneniaGroups()
        {
            var dataset = UserModule.instance().manager().GetAllNorneniaGroups();
            // Reads Tables[0] before returning, so a DataSet with no tables throws here.
            log.Info("GetAllNorneniaGroups(): nr of rows: " + dataset.Tables[0].Rows.Count.ToString() + ". Obsolete - used by reportmodule");
            return dataset;
        }

        public string AdminGroup
        {
            get
            {
                // The group name is a fixed value. It does not come from configuration or the
                // database.
                return "NorneniaAdmins";
            }
        }
        #endregion

        public bool IsUserInGroup(INornenia4User user, string groupName)
        {
            // Only groups returned by GetAssignedGroups for this user are checked. Whether that
            // list includes groups reached through nesting depends on the manager.
            var groups = UserModule.instance().manager().GetAssignedGroups(user.Id.Value);
            foreach (var ug in groups)
            {
                // Compares names case-insensitively, so "pamadmins" matches "NorneniaAdmins".
                if (string.Compare(ug.userGroupName, groupName, true) == 0)
                    return true;
            }
            return false;
        }

        public List<int> SearchGroupByContains(List<int> userIds)
        {
            return UserModule.instance().manager().SearchGroupByContains(userIds);
        }

        /// <summary>
        /// This connection parameter is a DBConnectionLogger, unlike the NorneniaDBConnection taken by
        /// ModifyTenant and DeleteTenant. The returned int is the value from AddTenant.
        /// </summary>
        public int CreateTenant(string name, string componentId, DBConnectionLogger connection = null, IDbTransaction transaction = null)
        {
            log.DebugFormat("CreateTenant({0})", name);
            return UserModule.instance().manager().AddTenant(name, componentId, connection, transaction);
        }

        public void ModifyTenant(int tenantId, string name, string componentId, NorneniaDBConnection connection = null, IDbTransaction transaction = null)
        {
            log.DebugFormat("ModifyTenant({0},{1})", tenantId, name);
            UserModule.instance().manager().ModifyTenant(tenantId, name, componentId, connection, transaction);
        }

        public void DeleteTenant(int tenantId, NorneniaDBConnection connection = null, IDbTransaction transaction = null)
        {
            log.DebugFormat("DeleteTenant({0})", tenantId);
            UserModule.instance().manager().DeleteTenant(tenantId, connection, transaction);
        }
		#region Partially obsolete ixvavik user/group methods
		// We have to keep some of these ixvavik ones although they are supposedly obsolete because the arc maker tool uses them
		#region Groups
		public INornenia4Group GetGroup(string GroupName)
		{
			var result = FindGroup(GroupName);
			// GetGroup throws when the group is not found, while FindGroup returns null. Callers
			// that can handle a missing group should use FindGroup.
			if (result == null)
				throw new GroupNotFoundException();

			return result;
		}

		public INornenia4Group GetGroup(int GroupID)
		{
			var result = FindGroup(GroupID);
			if (result == null)
				throw new GroupNotFoundException();

			return result;
		}

		public INornenia4Group FindGroup(string GroupName)
		{
			var nornenia4group = UserModule.instance().manager().GetGroupInfo(GroupName);
			if (nornenia4group == null)
				return null;
			// Wraps the manager's UserGroup in a Nornenia4Group so callers get an INornenia4Group.
			return new Nornenia4Group(nornenia4group);
		}

		public INornenia4Group FindGroup(int GroupID)
		{
			var nornenia4group = UserModule.instance().manager().GetGroupInfo(GroupID);
			if (nornenia4group == null)
				return null;
			return new Nornenia4Group(nornenia4group);
		}

		public INornenia4Group FindGroup(System.Guid guid)
		{
			// Unlike the name and id overloads, this returns the manager's result without wrapping
			// it and without a null check.
			return UserModule.instance().manager().GetGroupInfo(guid);
		}

		/// <summary>
		/// Gets all the users in a group
		/// 
		/// NOTE: This method is rather slow since it first find all the users and then instanses each one individually.
		/// If performance is important write a custom implementation.
		/// </summary>
		/// <param name="GroupName"></param>
		/// <returns></returns>
		public List<UserDetails> GetGroupUsers(string GroupName)
		{
			// Per the summary, each user is loaded one at a time, so the cost grows with the
			// number of members.
			return UserModule.instance().manager().GetUsersInGroup(GroupName);
		}
		#endregion
		#endregion
	}
}
