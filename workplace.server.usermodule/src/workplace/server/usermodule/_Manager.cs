using inPoint.Common;
using log4net;
using Nornenia.API;
using Nornenia.DB; using static Nornenia.DB.DBAccess;
using Nornenia.Unify.Common;
using System;
using System.Collections.Generic;
using System.Data;
using System.DirectoryServices;
using System.Linq;
using System.Net;
using workplace.AccessControlCommon;
using wpcommon;

namespace workplace.server.usermodule
{
	public partial class Manager
	{
        #region LOGIN_INFO

        /// <summary>
        /// Delete all entries in local login table corresponding to a certain user
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        public bool DeleteUserLocalLoginInfo(int userId)
        {
            using (NorneniaDBConnection connection = ConfigurationFileManager.NorneniaDbConnection)
            {
                using (NorneniaDBCommand command = connection.CreateCommand())
                {
                    // The user id is bound as a parameter and only the schema name is formatted
                    // into the text.
                    command.CommandText = string.Format("DELETE FROM {0}.IP_ST_USERLOGIN WHERE USER_ID = {1}", dataAccess.Schema, command.AddParameterIn("USER_ID", DbType.Int32, userId));
                    int cnt = command.ExecuteNonQuery();
                    // False means no login row existed for the user, which is not an error in
                    // itself.
                    return (cnt > 0);
                }
            }
        }

        /// <summary>
        /// Add a new user to table IP_ST_USERLOGIN using the supplied field values.
        /// </summary>
        /// <returns></returns>
        public bool CreateUserLocalLoginInfo(int userId, int creatorId, bool emailConfirmed = false, bool lockoutEnabled = false, DateTime? lockoutEnd = null,
                string passwordHash = null, string securityStamp = null, bool twoFactorEnabled = false, string twoFactorRecoveryCodes = null,
                 string twoFactorKey = null,int accesFailedCount=0, string loginToken =null, NorneniaDBConnection connection = null, IDbTransaction transaction = null)        
        {
            // Every column of the login row is written, so a new user starts with the given
            // defaults: flags as 0 or 1, counters at zero and the hash, stamp and tokens null
            // unless passed in.
            DataAccess.IP_USERLOGIN ipUL = DataAccess.ipUserlogin;

            // With a connection and transaction passed in, the insert joins the caller's
            // transaction; otherwise the context supplies its own.
            using (var dbctx = ConfigurationFileManager.CreateOrShareConnection(connection, transaction))
            {
                using (var insert = dbctx.Connection.CreateInsert(dbctx.Transaction, ipUL.TableName))
                {
                    insert.AddValue(ipUL.USER_ID, userId);
                    insert.AddValue(ipUL.EMAIL_CONFIRMED, emailConfirmed ? 1 : 0);
                    insert.AddValue(ipUL.LOCKOUT_ENABLED, lockoutEnabled ? 1 : 0);
                    insert.AddValue(ipUL.LOCKOUT_END, lockoutEnd);
                    insert.AddValue(ipUL.PASSWORD_HASH, passwordHash);
                    insert.AddValue(ipUL.SECURITY_STAMP, securityStamp);
                    insert.AddValue(ipUL.TWOFACTOR_ENABLED, twoFactorEnabled ? 1 : 0);
                    insert.AddValue(ipUL.ACCESSFAILED_COUNT, accesFailedCount);
                    insert.AddValue(ipUL.LOGIN_TOKEN, loginToken);                    
                    insert.AddValue(ipUL.CREATED_BY, creatorId);
                    insert.AddValue(ipUL.CREATED, DateTime.UtcNow);
                    insert.AddValue(ipUL.MFA_RECOVERY_CODES, twoFactorRecoveryCodes);
                    insert.AddValue(ipUL.MFA_KEY, twoFactorKey);

                    // The result is true whenever Execute returns; a failed insert surfaces as an
                    // exception, not as false.
                    int cnt = insert.Execute();
                    return true;
                }
            }
        }


        /// <summary>
        /// Add a new user to users table IP_ST_USERREFERENCE using values from the parameters.
        /// Create corresponding login info entry.
        /// </summary>
        /// <returns>new user id or -1.</returns>
        public int UserAddExternal(string email, string name, int creatorId, int tenantId, NorneniaDBConnection connection = null, IDbTransaction transaction = null)
        {
            int userId = -1;

            // The third argument differs from the other calls of CreateOrShareConnection, and the
            // Commit below depends on the transaction this context provides.
            using (var dbctx = ConfigurationFileManager.CreateOrShareConnection(connection, transaction, true))
            {
                using (var insert = dbctx.Connection.CreateInsert(dbctx.Transaction, ConfigurationFileManager.NorneniaDbSchema + ".IP_ST_USERREFERENCE"))
                {
                    insert.AddValue(DataAccess.TabNorneniaUserreference.USER_EMAIL, email);
                    // USER_NAME is the lower-cased e-mail, so names of external users compare
                    // without regard to case. A null e-mail throws here, inside the open
                    // connection scope and before anything is committed.
                    insert.AddValue(DataAccess.TabNorneniaUserreference.USER_NAME, email?.ToLower() ?? throw new ArgumentNullException(nameof(email)));
                    insert.AddValue(DataAccess.TabNorneniaUserreference.FULL_NAME, name);
                    // This timestamp uses local time, while the login row below uses UtcNow for
                    // CREATED.
                    insert.AddValue(DataAccess.TabNorneniaUserreference.LAST_ADUPDATE, DateTime.Now);
                    insert.AddValue(DataAccess.TabNorneniaUserreference.TENANT_ID, tenantId);

                    // specify autoincrement/hibernatesequence on USER_ID column of referenced table
                    insert.SetAutoKeyParameter(DataAccess.TabNorneniaUserreference.USER_ID.Name, DataAccess.TabNorneniaUserreference.USER_ID.DataType,
                                               DataAccess.TabNorneniaUserreference.USER_ID.Len1);

                    int cnt1 = insert.Execute();

                    // The generated key is read back from the insert; if none comes back the value
                    // falls to -1, which later skips the identity provider call.
                    userId = Nornenia.DB.DBAccess.ConvertValue(insert.AutoKeyValue, -1);
                }

                // insert login info
                bool res = CreateUserLocalLoginInfo(userId, creatorId, connection: dbctx.Connection, transaction: dbctx.Transaction);

                // The commit happens before the identity provider is called, so the provider is
                // only asked about a user row that is already stored.
                dbctx.Commit();
            }

            // Only a positive id reaches the provider; -1 from a failed key read never does.
            if (userId > 0)
            {
                // Call the identity provider to create the local user carrying credentials for external login
                try
                {
                    string fullUri = new Uri(new Uri(ConfigurationFileManager.IdentityAuthority), String.Format("/login/user/{0}", userId)).AbsoluteUri;

                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(fullUri);
                    using (WebResponse response = request.GetResponse()) { }
                }
                catch (Exception ex)
                {
                    // A failed provider call is only logged; the stored user and the returned id
                    // stand, so callers cannot tell from the result whether the provider was
                    // reached.
                    log.Exception(ex, $"UserAddExternal:Exception - calling IdentityProvider to create local user with credentials for external login from userId {userId}");
                }
            }

            return userId;
        }

        /// <summary>
        /// Check whether email is unique in IP_ST_UserReference table
        /// </summary>
        /// <returns></returns>
        public bool UserIsEmailUniqueForCreate(string email, NorneniaDBConnection connection = null, IDbTransaction transaction = null)
        {
            using (var dbctx = ConfigurationFileManager.CreateOrShareConnection(connection, transaction))
            {
                // The select asks for at most one USER_ID whose USER_EMAIL equals the given value
                // exactly, with no lower-casing.
                using (var cmd = dbctx.Connection.CreateSelect(dbctx.Transaction, 1, "USER_ID", ConfigurationFileManager.NorneniaDbSchema + ".IP_ST_USERREFERENCE", "USER_EMAIL", email))
                {
                    object result = cmd.ExecuteScalar();

                    // An empty result comes back as null or DBNull depending on the provider, so
                    // both are checked.
                    if (result == DBNull.Value || result == null)
                        return true;
                    else
                        return false;
                }
            }
        }

        /// <summary>
        /// Adds the SET clause only when the nullable argument has a value, converting it first, as
        /// with bool to 1 or 0; a null argument leaves the column out of the update.
        /// </summary>
        private void AddOptionalSetValue<T, U>(NorneniaDBCommandBuilder.Update command, ColumnInfo info, T? arg, Func<T, U> func) where T : struct
        {
            if (arg.HasValue)
                command.AddSet(info, func(arg.Value));
        }

        /// <summary>
        /// Adds the SET clause only for a non-null reference, so null means "leave unchanged" and a
        /// column cannot be set to null through this helper.
        /// </summary>
        private void AddSetIfNotNull<T>(NorneniaDBCommandBuilder.Update command, ColumnInfo info, T arg) where T : class
        {
            if (arg != null)
                command.AddSet(info, arg);
        }

        /// <summary>
        /// Update certain user fields in local info table IP_ST_USERLOGIN
        /// </summary>
        /// <returns></returns>
        public bool ChangeUserLocalLoginInfo(int userId, bool? emailConfirmed = null, bool? lockoutEnabled = null, bool setlockoutEnd = false, DateTime? lockoutEnd = null,
                string passwordHash = null, string securityStamp = null, bool? twoFactorEnabled = null, string twoFactorRecoveryCodes = null,
                string twoFactorKey = null, int? accesFailedCount = null, string loginToken = null,
                NorneniaDBConnection connection = null, IDbTransaction transaction = null)
        {
            DataAccess.IP_USERLOGIN ipUL = DataAccess.ipUserlogin;

            using (var dbctx = ConfigurationFileManager.CreateOrShareConnection(connection, transaction))
            {
                using (var update = dbctx.Connection.CreateUpdate(dbctx.Transaction, ipUL.TableName))
                {
                    // Exactly one user is targeted by USER_ID; the result is false when no row
                    // matched.
                    update.AddCondition(ipUL.USER_ID, "=", userId);
                    AddOptionalSetValue(update, ipUL.EMAIL_CONFIRMED, emailConfirmed, b => b ? 1 : 0);
                    AddOptionalSetValue(update, ipUL.LOCKOUT_ENABLED, lockoutEnabled, b => b ? 1 : 0);
                    // LOCKOUT_END is written only when setlockoutEnd is true, so a caller can
                    // clear the lockout by passing true with a null lockoutEnd; a null lockoutEnd
                    // alone leaves the stored value untouched.
                    if (setlockoutEnd)   // this require seperate handling, null is a legale update value
                        update.AddSet(ipUL.LOCKOUT_END, lockoutEnd);
                    AddSetIfNotNull(update, ipUL.PASSWORD_HASH, passwordHash);
                    AddSetIfNotNull(update, ipUL.SECURITY_STAMP, securityStamp);
                    AddOptionalSetValue(update, ipUL.TWOFACTOR_ENABLED, twoFactorEnabled, b => b ? 1 : 0);
                    AddSetIfNotNull(update, ipUL.MFA_RECOVERY_CODES, twoFactorRecoveryCodes);
                    AddSetIfNotNull(update, ipUL.MFA_KEY, twoFactorKey);
                    // A count of zero is a real value and is written; only null skips the column.
                    if (accesFailedCount != null)
                        update.AddSet(ipUL.ACCESSFAILED_COUNT, accesFailedCount.Value);
                    AddSetIfNotNull(update, ipUL.LOGIN_TOKEN, loginToken);

                    int cnt = update.Execute();
                    return cnt > 0;
                }
            }
        }
        #endregion

        #region Static methodes

        /// <summary>
        /// Check user in cache, if not in, compute and cache 
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        static public bool IsRootWithCache(int userId)
        {
            // Root status is cached under the plain user prefix, the same key that
            // CacheClearUserInfo removes for a non-zero id.
            string cacheId = ServerCache.CACHEPREFIX_USER + userId.ToString();
            object user = ServerCache.Get(cacheId, ServerCache.CACHEAREA_USER);

            // check user in cache
            if (user == null || !(user is bool))
            {
                bool isRoot = IsUserInRootGroup(userId);
                // The result stays in the cache for 5 units of sliding expiry and is tied to
                // CacheDependencyUserIsRoot, so invalidating that dependency drops every cached
                // root flag.
                ServerCache.SetSlidingDependencies(cacheId, isRoot, 5, ServerCache.CACHEAREA_USER, CacheDependencyUserIsRoot);
                return isRoot;
            }

            return (bool)user;
        }

        /// <summary>
        /// Check whether user is assigned to the root administrator group
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        internal static bool IsUserInRootGroup(int userId)
        {
            UserGroupList assignedGroups = UserModule.instance().manager().GetAssignedGroups(userId);
            // Group names are compared without regard to case.
            bool isRoot = assignedGroups.Exists(g => string.Equals(g.GroupName, NorneniaConstants.RootAdministratorGroup, StringComparison.OrdinalIgnoreCase));
            return isRoot;
        }

        /// <summary>
        /// Read user, store in cache.
        /// </summary>
        /// <param name="username"></param>
        /// <returns></returns>
        static public NorneniaUser GetUserByNameWithCache(string username)
        {
            string cacheId = ServerCache.CACHEPREFIX_USERNAME + username;
            NorneniaUser user = ServerCache.Get<NorneniaUser>(cacheId, ServerCache.CACHEAREA_USER);

            // check user in cache
            if (user == null)
            {
                user = UserModule.GetServices().GetNorneniaUserOptionalDomain(username);
                // Unknown names are not cached, so each lookup of a missing user goes back to the
                // services.
                if (user != null)
                {
                    // Cached by name under CacheDependencyUserByName; CacheClearUserInfos
                    // invalidates it for all users.
                    ServerCache.SetSlidingDependencies(cacheId, user, 5, ServerCache.CACHEAREA_USER, CacheDependencyUserByName);
                }
            }

            return user;
        }

        /// <summary>
        /// Read user, store in cache
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        static public NorneniaUser GetUserByIdWithCache(int userId)
        {
            string cacheId = ServerCache.CACHEPREFIX_USERID + userId.ToString();
            NorneniaUser user = ServerCache.Get<NorneniaUser>(cacheId, ServerCache.CACHEAREA_USER);

            // check user in cache
            if (user == null)
            {
                user = UserModule.GetServices().GetNorneniaUser(userId);
                // Misses are not cached, as in the lookup by name.
                if (user != null)
                {
                    ServerCache.SetSlidingDependencies(cacheId, user, 5, ServerCache.CACHEAREA_USER, CacheDependencyUserById);
                }
            }

            return user;
        }

        /// <summary>
        /// Check user is necessarily TenantAdmin, required for dangerous operations in special circumstances
        /// </summary>
        /// <param name="norneniaUser"></param>
        /// <returns></returns>
        static public bool IsSpecialTenantAdminUser(IPrincipalInfo norneniaUser)
        {
            // A missing tenant id becomes -1 before the expected admin name is built, and the
            // user's name is compared to it without regard to case.
            string tenantAdminUserName = PrincipalInfo.TenantAdminUserName(norneniaUser.TenantId ?? -1);

            return string.Equals(norneniaUser.Name, tenantAdminUserName, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Check user is necessarily TenantAdmin, required for dangerous operations in special circumstances
        /// </summary>
        /// <param name="norneniaUser"></param>
        /// <returns></returns>
        static public bool IsSpecialTenantAdminUser(NorneniaUser norneniaUser)
        {
            // This overload checks membership in the tenant admin group, not the user's name as
            // the IPrincipalInfo overload does.
            return IsTenantAdmin(norneniaUser);
        }

        /// <summary>
        /// Look whether user is part of the tenant administrator role
        /// </summary>
        /// <param name="norneniaUser"></param>
        /// <returns></returns>
        static public bool IsTenantAdmin(IPrincipalInfo norneniaUser)
        {
            // convert to NorneniaUser required by cache
            int id = norneniaUser.Id;
            string name = norneniaUser.Name;
            // Only id, name and tenant are copied, which is all the cached check reads.
            NorneniaUser user = new NorneniaUser(id, name, null, null)
            {
                TenantId = norneniaUser.TenantId ?? -1
            };

            return IsTenantAdmin(user);
        }

        /// <summary>
        /// Look whether user is part of the tenant administrator role
        /// </summary>
        /// <param name="norneniaUser"></param>
        /// <returns></returns>
        static public bool IsTenantAdmin(NorneniaUser norneniaUser)
        {
            // Id.Value throws if the user has no id.
            string cacheId = ServerCache.CACHEPREFIX_ADMINTA + norneniaUser.Id.Value.ToString();
            object isAdmin = ServerCache.Get(cacheId, ServerCache.CACHEAREA_USER);

            // check user in cache
            if (isAdmin == null || !(isAdmin is bool))
            {
                bool isTenantAdmin = IsTenantAdminGroupMember(norneniaUser);

                // The tenant admin flag shares CacheDependencyUserIsRoot with the root flag, so
                // invalidating it clears both kinds of entry.
                ServerCache.SetSlidingDependencies(cacheId, isTenantAdmin, 5, ServerCache.CACHEAREA_USER, CacheDependencyUserIsRoot);

                return isTenantAdmin;
            }

            return (bool)isAdmin;
        }

        /// <summary>
        /// Check whether user is assigned to the tenant administrator group of its tenant
        /// </summary>
        /// <param name="norneniaUser"></param>
        /// <returns></returns>
        internal static bool IsTenantAdminGroupMember(NorneniaUser norneniaUser)
        {
            // check for tenant administrator name
            string tenantAdminGroupName = PrincipalInfo.TenantAdminGroupName(norneniaUser.TenantId);

            // The group list is read for the user's id, and the tenant admin group name comes from
            // the user's own tenant.
            UserGroupList assignedGroups = UserModule.instance().manager().GetAssignedGroups(norneniaUser.Id.Value);

            bool isTenantAdmin = assignedGroups.Exists(g => string.Equals(tenantAdminGroupName, g.GroupName, StringComparison.OrdinalIgnoreCase));

            return isTenantAdmin;
        }

        /// <summary>
        /// Check whether user is site administrator
        /// </summary>
        /// <param name="norneniaUser"></param>
        /// <param name="uri">Uri may represent any level, uses first level (=Site)</param>
        /// <param name="isSiteOwnerCheck">Check applied to the site uri</param>
        /// <returns></returns>
        static public bool IsSiteAdmin(NorneniaUser norneniaUser, ItemURI uri, Func<ItemURI, bool> isSiteOwnerCheck)
        {
            // check whether uri at least contains site
            if (uri.GetLevelCount() < 1)
                return false;

            // restrict to first level, if URI contains more levels
            if (uri.GetLevelCount() > 1)
                uri = new ItemURI(uri.HierarchyID, new ItemURI.HierarchyTree(uri.Hierarchy.Levels.Take(1).ToList()));          // cut to first level, means site

            // now check for users role site admin
            bool result = isSiteOwnerCheck(uri);

            // The site owner decision belongs entirely to the supplied check; this method only
            // trims the URI to its first level. A URI with no levels is never a site admin.
            return result;
        }

        /// <summary>
        /// Remove user from user cache, which was stored under userid or user name
        /// </summary>
        /// <param name="norneniaUser"></param>
        public static void CacheClearUserInfo(NorneniaUser norneniaUser)
        {
            // Id.Value throws when the user carries no id.
            CacheClearUserInfo(norneniaUser.Id.Value, norneniaUser.Name);
        }

        /// <summary>
        /// Clears username from cached information
        /// </summary>
        /// <param name="guid"></param>
		public static void CacheClearUserInfo(Guid guid)
		{
			// A guid with no matching user clears nothing.
			var norneniaUser = FindUserDetailsByGuid(guid, null, null);
			if (norneniaUser != null)
			{
                CacheClearUserInfo(norneniaUser.Id, norneniaUser.Name);
			}
		}

        /// <summary>
        /// Remove all user per id and/or name
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="username"></param>
        public static void CacheClearUserInfo(int userId, string username)
        {
            // remove cached rights dependencies of this user
            if (userId != 0)
            {
                // Only the root flag entry is removed here; the tenant admin flag and the by-id
                // user entry stay until they expire or CacheDependencyUserIsRoot is invalidated.
                string cacheId = ServerCache.CACHEPREFIX_USER + userId.ToString();
                ServerCache.Remove(cacheId, ServerCache.CACHEAREA_USER);
            }
            else
                CacheDependencyUserIsRoot.Invalidate(); // clear all

            // remove cached user props
            if (username == null)
            {
                // Without a name, the name is looked up by id so the by-name entry can still be
                // removed; with id zero and no name nothing more is cleared.
                var user = FindUserById(userId, null, null);
                if (user != null)
                    username = user.Name;
            }
            if (username != null)
            {
                string cacheId = ServerCache.CACHEPREFIX_USERNAME + username;
                ServerCache.Remove(cacheId, ServerCache.CACHEAREA_USER);
            }
        }

        /// <summary>
        /// Clear all user from the cache
        /// </summary>
        public static void CacheClearUserInfos()
        {
            // remove all cached rights dependencies of user
            CacheDependencyUserIsRoot.Invalidate();

            // remove all cached user props
            CacheDependencyUserByName.Invalidate();
            // By-id entries are cleared only here, not in the per-user clearing above.
            CacheDependencyUserById.Invalidate();
        }

        /// <summary>
        /// Search user id in registry only
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        static public IPrincipalInfo FindUserById(int userId, NorneniaDBConnection connection = null, IDbTransaction transaction = null)
        {
            // The first flag requests details and the second requires the user to exist; the Find
            // variants pass false for the second, the Get variants pass true.
            return FindPrincipal(false, false, userId, null, null, null, connection, transaction, null);
        }

        /// <summary>
        /// Search user name in registry only
        /// </summary>
        /// <param name="userName"></param>
        /// <returns></returns>
        static public IPrincipalInfo FindUserByName(string userName, NorneniaDBConnection connection = null, IDbTransaction transaction = null)
        {
            // Zero as the id means "not searching by id"; exactly one of id, name, guid or e-mail
            // is given.
            return FindPrincipal(false, false, 0, userName, null, null, connection, transaction, null);
        }

        /// <summary>
        /// Search user guid in registry only
        /// </summary>
        /// <param name="guid"></param>
        /// <returns></returns>
        static public IPrincipalInfo FindUserByGuid(Guid guid, NorneniaDBConnection connection = null, IDbTransaction transaction = null)
        {
            return FindPrincipal(false, false, 0, null, guid, null, connection, transaction, null);
        }

        /// <summary>
        /// Search email in registry only
        /// </summary>
        /// <param name="userEmail"></param>
        /// <returns></returns>
        static public IPrincipalInfo FindUserByEmail(string userEmail, NorneniaDBConnection connection = null, IDbTransaction transaction = null)
        {
            return FindPrincipal(false, false, 0, null, null, userEmail, connection, transaction, null);
        }

        /// <summary>
        /// Read user from registry upon user id
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        static public IPrincipalInfo GetUserById(int userId, NorneniaDBConnection connection = null, IDbTransaction transaction = null)
        {
            return FindPrincipal(false, true, userId, null, null, null, connection, transaction, null);
        }

        /// <summary>
        /// Read user from registry upon user name
        /// </summary>
        /// <param name="userName"></param>
        /// <returns></returns>
        static public IPrincipalInfo GetUserByName(string userName, NorneniaDBConnection connection = null, IDbTransaction transaction = null)
        {
            return FindPrincipal(false, true, 0, userName, null, null, connection, transaction, null);
        }

        /// <summary>
        /// Read user from registry upon user guid
        /// </summary>
        /// <param name="guid"></param>
        /// <returns></returns>
        static public IPrincipalInfo GetUserByGuid(Guid guid, NorneniaDBConnection connection = null, IDbTransaction transaction = null)
        {
            return FindPrincipal(false, true, 0, null, guid, null, connection, transaction, null);
        }

        /// <summary>
        /// Read user from registry upon email
        /// </summary>
        /// <param name="userEmail"></param>
        /// <returns></returns>
        static public IPrincipalInfo GetUserByEmail(string userEmail, NorneniaDBConnection connection = null, IDbTransaction transaction = null)
        {
            return FindPrincipal(false, true, 0, null, null, userEmail, connection, transaction, null);
        }

        /// <summary>
        /// Search users according to criteria
        /// </summary>
        /// <param name="searchcriteria"></param>
        /// <returns></returns>
        static public List<IPrincipalInfo> SearchUsers(string searchcriteria, int? optionalTenantId = null, int[] include = null)
        {
            // Without details, no custom fields, no update date and no deletion filter are
            // applied.
            return SearchPrincipals(false, searchcriteria, false, optionalTenantId, include, null, null, null, null);
        }

        /// <summary>
        /// Search user id in registry only, including custom fields
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        static public UserDetails FindUserDetailsById(int userId, NorneniaDBConnection connection = null, IDbTransaction transaction = null)
        {
            // The cast assumes FindPrincipal returns UserDetails when details are requested; a
            // null result passes through the cast as null.
            return (UserDetails)FindPrincipal(true, false, userId, null, null, null, connection, transaction, null);
        }

        /// <summary>
        /// Search user name in registry only
        /// </summary>
        /// <param name="userName"></param>
        /// <returns></returns>
        static public UserDetails FindUserDetailsByName(string userName, NorneniaDBConnection connection = null, IDbTransaction transaction = null)
        {
            return (UserDetails)FindPrincipal(true, false, 0, userName, null, null, connection, transaction, null);
        }

		/// <summary>
		/// Search user name within a tenant in registry only
		/// </summary>
		/// <param name="userName"></param>
		/// <param name="tenantId"></param>
		/// <returns></returns>
		static public UserDetails FindUserDetailsByNameTenantId(string userName, int tenantId, NorneniaDBConnection connection = null, IDbTransaction transaction = null)
		{
			// Only this lookup passes a tenant id, limiting the name search to that tenant.
			return (UserDetails)FindPrincipal(true, false, 0, userName, null, null, connection, transaction, tenantId);
		}

		/// <summary>
		/// Search user guid in registry only
		/// </summary>
		/// <param name="guid"></param>
		/// <returns></returns>
		static public UserDetails FindUserDetailsByGuid(Guid guid, NorneniaDBConnection connection = null, IDbTransaction transaction = null)
        {
            return (UserDetails)FindPrincipal(true, false, 0, null, guid, null, connection, transaction, null);
        }

        /// <summary>
        /// Search email in registry only, including custom fields
        /// </summary>
        /// <param name="userEmail"></param>
        /// <returns></returns>
        static public UserDetails FindUserDetailsByEmail(string userEmail, NorneniaDBConnection connection = null, IDbTransaction transaction = null)
        {
            return (UserDetails)FindPrincipal(true, false, 0, null, null, userEmail, connection, transaction, null);
        }

        /// <summary>
        /// Read user from registry upon user id, including custom fields
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        static public UserDetails GetUserDetailsById(int userId, NorneniaDBConnection connection = null, IDbTransaction transaction = null)
        {
            return (UserDetails)FindPrincipal(true, true, userId, null, null, null, connection, transaction, null);
        }

        /// <summary>
        /// Read user from registry upon user name, including custom fields
        /// </summary>
        /// <param name="userName"></param>
        /// <returns></returns>
        static public UserDetails GetUserDetailsByName(string userName, NorneniaDBConnection connection = null, IDbTransaction transaction = null)
        {
            return (UserDetails)FindPrincipal(true, true, 0, userName, null, null, connection, transaction, null);
        }

        /// <summary>
        /// Read user from registry upon user guid, including custom fields
        /// </summary>
        /// <param name="guid"></param>
        /// <returns></returns>
        static public UserDetails GetUserDetailsByGuid(Guid guid, NorneniaDBConnection connection = null, IDbTransaction transaction = null)
        {
            return (UserDetails)FindPrincipal(true, true, 0, null, guid, null, connection, transaction, null);
        }

        /// <summary>
        /// Read user from registry upon email, including custom fields
        /// </summary>
        /// <param name="userEmail"></param>
        /// <returns></returns>
        static public UserDetails GetUserDetailsByEmail(string userEmail, NorneniaDBConnection connection = null, IDbTransaction transaction = null)
        {
            return (UserDetails)FindPrincipal(true, true, 0, null, null, userEmail, connection, transaction, null);
        }

        /// <summary>
        /// Search users according to criteria, including custom fields
        /// </summary>
        /// <param name="searchcriteria"></param>
        /// <returns></returns>
        static public List<UserDetails> SearchUsersDetails(string searchcriteria, bool includeCustomFields, int? optionalTenantId = null, int[] includeIds = null,
                                                            DateTime? lastUpdateAfter = null, UserDeletionState[] includeDeleted = null,
                                                            NorneniaDBConnection connection = null, IDbTransaction transaction = null)
        {
            var users = SearchPrincipals(true, searchcriteria, includeCustomFields, optionalTenantId, includeIds, lastUpdateAfter, includeDeleted, connection, transaction);
            // A null result from the search passes through as null rather than an empty list.
            return users?.Select(x => (UserDetails)x).ToList();
        }

        #endregion
    }
}
