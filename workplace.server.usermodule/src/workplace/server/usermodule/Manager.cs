/*
 * Reads and changes rows of the Users table and checks group and user ids against the Groups and
 * Users tables, using SQL built from ConfigurationFileManager.NorneniaDbSchemaDot and parameters
 * added to each command. Single-user lookups go through QueryNorneniaUser, which picks one WHERE
 * criterion by a fixed precedence and maps the matching row with ReadNorneniaUser. GetNorneniaUser
 * wraps that lookup and turns a miss into UserNotFoundException. GetNorneniaUserByNameWithDomain
 * resolves a domain-qualified name to a guid in Active Directory, finds the stored user, and then
 * rewrites the stored name for that guid. The member checks accept an optional connection and
 * transaction so they can run inside a caller's transaction.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.DirectoryServices.AccountManagement;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Authentication;
using wpcommon;
using DBAccess = Nornenia.DB.DBAccess;

namespace workplace.server.usermodule
{
    /// <summary>
    /// This class managers users and groups and provides methods for it:
    ///     - Read all users
    ///     - Get the one user matching the guid
    ///     - Get the one user matching the name
    ///     - Update user information
    /// </summary>
    public partial class Manager
    {
        /// <summary>
        /// Reads all the users that are in the database and returns them as a datatable
        /// </summary>
        /// <returns>A dataset containing all users in the database.</returns>
        /// <seealso cref="System.Data.DataSet"/>
        public DataSet GetAllNorneniaUsers()
        {
            // Both usings dispose the connection and the command once Fill has run. The returned
            // DataSet still holds the rows, because a data adapter's Fill copies them into the
            // set.
            using (var connection = DataAccess.GetConnection())
            using (var cmd = this.dataAccess.CmdGetAllNorneniaUsers(connection))
            {
                var retVal = new DataSet();
                // The adapter is created from the command itself, so Fill runs this command's
                // query.
                var ada = cmd.CreateDataAdapter();
                // Callers read the result through the table name DataTableNorneniaUsers.
                ada.Fill(retVal, "DataTableNorneniaUsers");

                return retVal;
            }
        }

        /// <summary>
        /// Finds a user by identifying data like username, guid, userid or email
        /// </summary>
        /// <returns>Returns a NorneniaUser with the given parameters.</returns>
        /// <seealso cref="Nornenia.API.NorneniaUser"/>
        [Obsolete("This method was replaced with Manager.FindUserByName! Will be removed in the next version!", true)]
        public Nornenia.API.NorneniaUser FindNorneniaUser(string username = null, int userId = 0, Guid? guid = null, string userEmail = null)
        {
            // The Obsolete error flag makes every call site fail to compile. The body returns
            // QueryNorneniaUser's result directly, so a miss gives null here instead of an
            // exception.
            return QueryNorneniaUser(username, userId, guid, userEmail);
        }

        public static Nornenia.API.NorneniaUser GetNorneniaUserById(int userID)
        {
            // With only an id, every earlier branch in QueryNorneniaUser is skipped and the final
            // UserId branch runs. A miss for id 5 throws "Unable to find user with userId '5'". An
            // id of 0 still queries UserId = 0, but the error message then reports it as name.
            return GetNorneniaUser(null, userID, null, null);
        }

        /// <summary>
        /// Finds a user by identifying data like username, guid, userid or email
        /// </summary>
        /// <returns>
        ///     Returns a NorneniaUser with the given parameters.
        ///     Valid data types for username and email are strings.
        /// </returns>
        /// <param name="username">Username of the user. (Type: string)</param>
        /// <param name="userId">Id of the user. (Type: int)</param> 
        /// <param name="guid">Guid of the user. (Type: guid)</param>
        /// <param name="userEmail">Email of the user. (Type: string)</param>
        /// <seealso cref="Nornenia.API.NorneniaUser"/>
        public static Nornenia.API.NorneniaUser GetNorneniaUser(string username = null, int userId = 0, Guid? guid = null, string userEmail = null)
        {
            // A null result means no row matched. A second matching row has already thrown inside
            // QueryNorneniaUser.
            var user = QueryNorneniaUser(username, userId, guid, userEmail);

            if (user == null)
            {
                // A name counts as domain-qualified only with a single backslash and no doubled
                // one. For example, corp\jdoe qualifies and corp\\jdoe does not. This must match
                // the same test in QueryNorneniaUser so the error message names the criterion that was
                // actually searched.
                bool containsDomainCharacter = false;
                if (username != null)
                {
                    if (username.Contains("\\"))
                    {
                        if (!username.Contains("\\\\"))
                        {
                            containsDomainCharacter = true;
                        }
                    }
                }
                // The branch order follows QueryNorneniaUser's precedence: qualified name, guid,
                // e-mail, plain name, then id.
                string objMatch;
                string objName;
                if (containsDomainCharacter)
                {
                    objMatch = username;
                    objName = "username";
                }
                else if (guid.HasValue)
                {
                    // This branch runs only when HasValue is true, so the text is the Guid's own
                    // string form.
                    objMatch = guid.ToString();
                    objName = "guid";
                }
                else if (userEmail != null)
                {
                    objMatch = userEmail;
                    objName = "userEmail";
                }
                else if (userId == 0)
                {
                    objMatch = username;
                    objName = "name";
                }
                else
                {
                    objMatch = userId.ToString();
                    objName = "userId";
                }

                // A missing user always ends in UserNotFoundException, so callers of GetNorneniaUser
                // never get null back.
                throw new UserNotFoundException(string.Format("Unable to find user with {0} '{1}'.", objName, objMatch));
            }

            return user;
        }

        /// <summary>
        /// Returns null for no row and the mapped user for exactly one row, and throws
        /// UserNotFoundException on a second row. Only one criterion goes into the WHERE clause,
        /// even when several arguments are given.
        /// </summary>
        private static Nornenia.API.NorneniaUser QueryNorneniaUser(string username = null, int userId = 0, Guid? guid = null, string userEmail = null)
        {
            bool containsDomainCharacter = false;
            if (username != null)
            {
                if (username.Contains(@"\"))
                {
                    if (!username.Contains(@"\\"))
                    {
                        containsDomainCharacter = true;
                    }
                }
            }

            using (var connection = ConfigurationFileManager.NorneniaDbConnection)
            {
                using (var command = connection.CreateCommand(null))
                {
                    var sqlTextSelect = string.Empty;
                    if (containsDomainCharacter)
                    {
                        // Despite its name, GetSchemaPrefix returns the whole SELECT column list
                        // and the FROM clause, so each branch only appends its WHERE condition.
                        sqlTextSelect = GetSchemaPrefix() + " WHERE \"Name\" = ";
                        // Names and e-mails are lowercased before the comparison.
                        // GetNorneniaUserByNameWithDomain also writes names lowercased, so the stored
                        // values and the lookups stay in the same case.
                        sqlTextSelect += command.AddParameterIn("userName", System.Data.DbType.String, username.ToLower(), 255);
                    }
                    else if (guid != null)
                    {
                        sqlTextSelect = GetSchemaPrefix() + " WHERE \"userGuid\" = ";
                        // The guid is bound as an ANSI string in the lowercase hyphenated form
                        // from Guid.ToString, with a declared size of 128. Stored userGuid values
                        // must use the same text form to match.
                        var parameterName = command.AddParameterIn("userGuid", System.Data.DbType.AnsiString, guid.ToString(), 128);
                        sqlTextSelect += parameterName;
                    }
                    else if (userEmail != null)
                    {
                        sqlTextSelect = GetSchemaPrefix() + " WHERE \"Email\" = ";
                        var parameterName = command.AddParameterIn("userEmail", System.Data.DbType.AnsiString, userEmail.ToLower(), 350);
                        sqlTextSelect += parameterName;
                    }
                    else if (userId == 0 && username != null)
                    {
                        // Reaching here means the name is not single-backslash qualified. If it
                        // contains a doubled backslash, it is lowercased and compared as given,
                        // with no fallback domain added.
                        var containsDomain = username.Contains(@"\\");
                        sqlTextSelect = GetSchemaPrefix();

                        if (containsDomain)
                        {
                            sqlTextSelect += " WHERE \"Name\" = " + command.AddParameterInValue("username", username.ToLower());
                        }
                        else
                        {
                            // An unqualified name can only be searched when a fallback domain is
                            // configured; otherwise the lookup throws before any query runs.
                            if (string.IsNullOrWhiteSpace(ConfigurationFileManager.FallbackNTDomain))
                            {
                                throw new UserNotFoundException("Unable to find user with name '" + username + "'. Please use the username with the domain i. e. user@domain or domain\\user.");
                            }
                            // Example: FallbackNTDomain "CORP" and username "JDoe" give the search
                            // value "corp\jdoe".
                            var actualUsername = ConfigurationFileManager.FallbackNTDomain + @"\" + username;
                            actualUsername = actualUsername.ToLower();
                            sqlTextSelect += " WHERE \"Name\" = " + command.AddParameterInValue("userName", actualUsername);
                        }
                    }
                    else
                    {
                        // Reached when userId is non-zero, or when userId is 0 and no username,
                        // guid or e-mail was given. In that second case the query runs with UserId
                        // = 0.
                        sqlTextSelect = GetSchemaPrefix() + " WHERE \"UserId\" = ";
                        sqlTextSelect += command.AddParameterInValue("userId", userId);
                    }

                    Nornenia.API.NorneniaUser norneniaUser = null;

                    command.CommandText = sqlTextSelect;
                    using (var reader = command.ExecuteReader())
                    {
                        int count = 0;
                        // All rows are read so that a duplicate can be detected. The duplicate
                        // message quotes username even when the search was by guid or e-mail.
                        while (reader.Read())
                        {
                            count++;
                            if (count > 1)
                            {
                                throw new UserNotFoundException("Found more than one user with name '" + username + "'. Please use the username with the domain i. e. user@domain or domain\\user.");
                            }
                            // ReadNorneniaUser reads columns by position, so it depends on the
                            // column order in GetSchemaPrefix.
                            norneniaUser = ReadNorneniaUser(reader);
                        }
                    }
                    return norneniaUser;
                }
            }
        }

        /// <summary>
        /// First takes the domain's "dc" value and the account's guid from Active Directory, then
        /// loads the stored user with GetNorneniaUser. If the bare names agree, it overwrites the
        /// stored Name of the row with that guid with the lowercased input name. The steps run in
        /// this order because the UPDATE is keyed on the guid that the directory lookup produced.
        /// </summary>
        public Nornenia.API.NorneniaUser GetNorneniaUserByNameWithDomain(string userNameWithDomain)
        {
            string domainName = "";
            string userName = "";
            Guid? userGuid = null;
            string domainNameDNS = "";

            UserModule.GetUserNameWithoutDomain(userNameWithDomain, out domainName, out userName);

            // Only a name whose domain part comes back non-empty gets past this point.
            if (string.IsNullOrEmpty(domainName))
            {
                throw new Exception(String.Format("Missing domain in user explicit username '{0}'", userName));
            }


            try
            {
                System.DirectoryServices.ActiveDirectory.DirectoryContext context = null;
                // Explicit credentials are used only when both LdapUser and LdapPassword are set.
                // If either is empty, the directory context uses the security context of the
                // running process.
                if (string.IsNullOrEmpty(ConfigurationFileManager.LdapUser) ||
                    string.IsNullOrEmpty(ConfigurationFileManager.LdapPassword))
                {
                    context = new System.DirectoryServices.ActiveDirectory.DirectoryContext(System.DirectoryServices.ActiveDirectory.DirectoryContextType.Domain,
                        domainName);
                }
                else
                {
                    context = new System.DirectoryServices.ActiveDirectory.DirectoryContext(System.DirectoryServices.ActiveDirectory.DirectoryContextType.Domain,
                        domainName, ConfigurationFileManager.LdapUser, ConfigurationFileManager.LdapPassword);
                }
                // The domain's "dc" attribute is the name that the PrincipalContext below connects
                // with. Only the two exception types caught below are rewrapped; any other
                // exception propagates unchanged.
                domainNameDNS = System.DirectoryServices.ActiveDirectory.Domain.GetDomain(context).GetDirectoryEntry().Properties["dc"].Value.ToString();
            }
            catch (AuthenticationException ex)
            {
                var msg = String.Format("Authentication of context failed because of wrong credentials for domain '{0}'.", domainName);
                log.Debug(String.Format("{0}\n{1}", msg, ex.ToString()));
                throw new Exception(msg);
            }
            catch (System.DirectoryServices.DirectoryServicesCOMException ex)
            {

                throw new Exception(String.Format("Error getting domain name for '{0}': {1}", userNameWithDomain, ex.Message));
            }


            try
            {
                PrincipalContext domainContext;
                // This is the same credential rule as above, written as the opposite test: both
                // values set means explicit credentials.
                if (!string.IsNullOrEmpty(ConfigurationFileManager.LdapUser) &&
                    !string.IsNullOrEmpty(ConfigurationFileManager.LdapPassword))
                {
                    domainContext = new PrincipalContext(ContextType.Domain, null, domainNameDNS, ConfigurationFileManager.LdapUser, ConfigurationFileManager.LdapPassword);
                }
                else
                {
                    domainContext = new PrincipalContext(ContextType.Domain, null, domainNameDNS);
                }

                // Disposing ctx also disposes domainContext. If FindByIdentity finds no account
                // with that SAM account name, userGuid stays null and the lookup below runs
                // without a guid.
                using (var ctx = domainContext)
                using (System.DirectoryServices.AccountManagement.Principal up = System.DirectoryServices.AccountManagement.Principal.FindByIdentity(ctx, System.DirectoryServices.AccountManagement.IdentityType.SamAccountName, userName))
                {
                    if (up != null)
                    {
                        userGuid = up.Guid;
                    }
                }

            }
            catch (Exception ex)
            {
                // Every failure in the account lookup is rethrown as a plain Exception that keeps
                // only the inner message.
                throw new Exception(String.Format("Error getting user '{0}': {1}", userNameWithDomain, ex.Message));
            }

            // GetNorneniaUser throws when nothing matches, so norneniaUser is non-null after this call. A
            // name with a single backslash takes precedence over the guid in that lookup.
            Nornenia.API.NorneniaUser norneniaUser = GetNorneniaUser(userNameWithDomain, 0, userGuid, null);

            // This is an ordinal, case-insensitive comparison of the bare user name against the
            // bare part of the stored name.
            string storedDomainName;
            string storedUserName;
            // The stored name is split the same way as the input so that only the bare user names
            // are compared. Example: input corp\jdoe and stored name CORP\JDoe both give jdoe, so
            // the check passes.
            UserModule.GetUserNameWithoutDomain(norneniaUser.Name, out storedDomainName, out storedUserName);
            if (!String.Equals(userName, storedUserName, StringComparison.OrdinalIgnoreCase))
            {
                throw new Exception(String.Format("DB entry for user guid '{0}' is belongs to different user name '{1}' instead of '{2}' in user store",
                    userGuid, userName, norneniaUser.Name));
            }
            else
            {
                // try to update user name, matching guid
                using (var conn = ConfigurationFileManager.NorneniaDbConnection)
                using (var cmd = conn.CreateCommand(null))
                {
                    // Only the row whose userGuid matches is renamed, and the new Name is
                    // lowercased so later lookups in QueryNorneniaUser, which lowercase too, still
                    // find it.
                    cmd.CommandText = String.Format("UPDATE {0}\"Users\" SET \"Name\" = {1} WHERE \"userGuid\" = {2}",
                        ConfigurationFileManager.NorneniaDbSchemaDot,
                        cmd.AddParameterIn("userName", System.Data.DbType.String, userNameWithDomain.ToLower(), 255),
                        cmd.AddParameterIn("userGuid", System.Data.DbType.AnsiString, userGuid.ToString(), 128));

                    var x = cmd.ExecuteNonQuery();
                    // Zero affected rows means no row carries that guid text, and this throws even
                    // though the user was already found by name.
                    if (x == 0)
                    {
                        throw new UserNotFoundException("Could not find user with username '" + userNameWithDomain + "'.");
                    }
                }

            }

            return norneniaUser;
        }

        public void InvalidateAllAdUpdates()
        {
            // For any other sync source the method does nothing.
            if (this.Synchsource == SynchSource.ad)
            {
                using (var conn = ConfigurationFileManager.NorneniaDbConnection)
                {
                    using (var trans = conn.BeginTransaction())
                    {
                        // The UPDATE runs inside a transaction and is committed only after Execute
                        // returns. If it throws, the transaction is disposed without a commit.
                        using (var dbCmdUpdate = new DBAccess.NorneniaDBCommandBuilder.Update(conn, trans, ConfigurationFileManager.NorneniaDbSchemaDot + "\"Users\""))
                        {
                            // The condition 1=1 makes the update apply to every user row.
                            dbCmdUpdate.AddConditionsRaw(@" 1=1 ");
                            // Every row gets the same value: the local current time minus 1000
                            // days.
                            dbCmdUpdate.AddSet("\"UserModifiedInterop\"", DateTime.Now - TimeSpan.FromDays(1000));

                            int x = dbCmdUpdate.Execute();

                            trans.Commit();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The column order here fixes the ordinals that ReadNorneniaUser reads, 0 to 8. Adding or
        /// reordering a column means changing both methods together.
        /// </summary>
        private static string GetSchemaPrefix()
        {
            return "SELECT \"UserId\", \"Name\", \"Language\", \"Email\", \"AuthenticationType\", \"userGuid\", \"Description\", \"UserModifiedInterop\", \"TenantId\" FROM " + ConfigurationFileManager.NorneniaDbSchemaDot + "\"Users\"";
        }

        private static Nornenia.API.NorneniaUser ReadNorneniaUser(System.Data.IDataReader reader)
        {
            // The id and the tenant id fall back to 0, and most text columns fall back to an empty
            // string. AuthenticationType is read with no default.
            int userId = DBAccess.ConvertValue<int>(reader, 0, 0);
            string username = DBAccess.GetValue<string>(reader, 1, "");
            string language = DBAccess.GetValue<string>(reader, 2, "").Trim();
            string email = DBAccess.GetValue<string>(reader, 3, "");
            string user_modified = DBAccess.GetValue<string>(reader, 7, "").Trim();
            string user_modifiedInterop = DBAccess.GetValue<string>(reader, 7, "").Trim();
            string userDescription = DBAccess.GetValue<string>(reader, 6, "").Trim();
            string userGuid = DBAccess.GetValue<string>(reader, 5, "").Trim();
            string authenticationType = DBAccess.GetValue<string>(reader, 4);
            int tenantId = DBAccess.ConvertValue<int>(reader, 8, 0);

            // A missing modification value is only logged; the user is still built and returned.
            if (string.IsNullOrEmpty(user_modified) || string.IsNullOrEmpty(user_modifiedInterop))
            {
                log.Info(String.Format("Undefined user_modified dates for user '{0}' (ID: {1}) in users table of workplace database.", username, userId));
            }

            var user = new Nornenia.API.NorneniaUser(userId, username, language, email, null, authenticationType);
            user.TenantId = tenantId;
            // The root-user flag compares the stored name with ConfigurationFileManager.RootUser,
            // ignoring case under the current culture.
            user.IsRootUser = user.Name.Equals(ConfigurationFileManager.RootUser, StringComparison.CurrentCultureIgnoreCase);
            user.Description = userDescription;
            user.UserGuid = userGuid;
            return user;
        }

        /// <summary>
        /// Returns true when at least one of the listed groups or users has a row with a different
        /// tenant. The early false applies when each array is null or empty.
        /// </summary>
        internal bool AnyMemberExists(Nornenia.API.NorneniaUser norneniaUser, int[] userIds, int[] groupIds, 
            DBAccess.NorneniaDBConnection connection = null, System.Data.IDbTransaction transaction = null)
        {
            // Example: userIds null and groupIds an empty array return false without opening a
            // connection.
            if ((null == userIds || 0 == userIds.Length) &&
                (null == groupIds || 0 == groupIds.Length))
            {
                return false;
            }
            // The passed connection and transaction go to CreateOrShareConnection, and the command
            // is created on dbCtx's connection and transaction, so it runs in the same transaction
            // as the caller's work.
            using (var dbCtx = ConfigurationFileManager.CreateOrShareConnection(connection, transaction, false))
            using (var cmd = dbCtx.Connection.CreateCommand(dbCtx.Transaction))
            {
                var sql_grouptext = string.Empty;
                var tenantIdParam = cmd.AddParameterIn("tenantId", DbType.Int32, norneniaUser.TenantId);
                // This parameter is fixed at 0 and is used in both SELECTs. It excludes rows whose
                // GroupId or UserId is 0.
                var groupIdParam = cmd.AddParameterIn("groupId", DbType.Int32, 0);
            
                if (null != groupIds && 0 != groupIds.Length)
                {
                    // Example: groupIds {3,4} and userIds {7} produce one Groups SELECT and one
                    // Users SELECT joined by UNION ALL. Both SELECTs compare TenantId with the
                    // same tenant parameter.
                    sql_grouptext = string.Format(
                        @"SELECT 1 FROM {0}""Groups"" WHERE {1} AND ""TenantId"" <> {2} AND ""GroupId"" <> {3}",
                        ConfigurationFileManager.NorneniaDbSchemaDot,
                        DBUtility.GetListConditionForIN(dbCtx.Connection, dbCtx.Transaction, groupIds),
                        tenantIdParam, groupIdParam
                    );
                }

                if (null != userIds && 0 != userIds.Length)
                {
                    if (sql_grouptext != string.Empty)
                    {
                        sql_grouptext += " UNION ALL ";
                    }
                    sql_grouptext +=
                        string.Format(
                            @"SELECT 1 FROM {0}""Users"" WHERE {1} AND ""TenantId"" <> {2} AND ""UserId"" <> {3}",
                            ConfigurationFileManager.NorneniaDbSchemaDot,
                            DBUtility.GetListConditionForIN(dbCtx.Connection, dbCtx.Transaction, userIds),
                            tenantIdParam, groupIdParam);
                }
                


                cmd.CommandText = sql_grouptext;
                
                // ExecuteScalar returns null when the query gives no rows. Any single row, from
                // either table, makes the result true.
                bool tenantExists = (null != cmd.ExecuteScalar());

                return tenantExists;
            }
        }

        /// <summary>
        /// Returns true when the number of rows found in Groups plus Users equals the total length
        /// of both arrays. Null or empty arrays add 0 to both counts, so two empty inputs give
        /// true. Example: groupIds {1,2} and userIds {9} with counts 2 and 1 give 3 == 3, which is
        /// true. Duplicate ids can never match: {5,5} expects 2 rows, but COUNT finds only 1.
        /// </summary>
        internal bool AllMembersExist(int[] userIds, int[] groupIds, 
            DBAccess.NorneniaDBConnection connection = null, System.Data.IDbTransaction transaction = null)
        {
            int countChecks = 0;
            int countfoundItems = 0;
            using (var dbCtx = ConfigurationFileManager.CreateOrShareConnection(connection, transaction, false))
            using (var cmdGroups = dbCtx.Connection.CreateCommand(dbCtx.Transaction))
            using (var cmdUsers = dbCtx.Connection.CreateCommand(dbCtx.Transaction))
            {
                var sql_grouptext = string.Empty;
                if (null != groupIds)
                {
                    if (0 != groupIds.Length)
                    {
                        countChecks += groupIds.Length;

                        sql_grouptext =
                            string.Format(
                                @"SELECT COUNT(1) FROM {0}""Groups"" WHERE {1}",
                                ConfigurationFileManager.NorneniaDbSchemaDot,
                                DBUtility.GetListConditionForIN(dbCtx.Connection, dbCtx.Transaction, groupIds));

                        cmdGroups.CommandText = sql_grouptext;
                        countfoundItems = Convert.ToInt32(cmdGroups.ExecuteScalar());
                    }
                }
                if (null != userIds)
                {
                    if (0 != userIds.Length)
                    {
                        countChecks += userIds.Length;
                            
                        sql_grouptext =
                            string.Format(
                                @"SELECT COUNT(1) FROM {0}""Users"" WHERE {1}",
                                ConfigurationFileManager.NorneniaDbSchemaDot,
                                DBUtility.GetListConditionForIN(dbCtx.Connection, dbCtx.Transaction, userIds));

                        cmdUsers.CommandText = sql_grouptext;
                        // The users' count is added to the groups' count, so the comparison below
                        // uses the combined total.
                        countfoundItems += Convert.ToInt32(cmdUsers.ExecuteScalar());
                    }
                }

                if (countChecks == countfoundItems)
                {
                    return true;
                }

                return false;

            }
        }

        /// <summary>
        /// Checks the new members for members of a different tenant or for members that do not exist.
        /// </summary>
        /// <param name="norneniaUser"></param>
        /// <param name="userIds"></param>
        /// <param name="groupIds"></param>
        public void GetListOfInvalidMembers(Nornenia.API.NorneniaUser norneniaUser, int[] userIds, int[] groupIds, bool differentTenantExist, out string differentTenantMsg, bool notExistingMembers, out string notExistingMemberMsg, 
            Nornenia.DB.DBAccess.NorneniaDBConnection connection = null, System.Data.IDbTransaction transaction = null)
        {
            // Both out strings start empty, so callers always get a value even when no check runs.
            differentTenantMsg = string.Empty;
            notExistingMemberMsg = string.Empty;
            string msg = string.Empty;

            using (var dbCtx = ConfigurationFileManager.CreateOrShareConnection(connection, transaction, false))
            using (var cmdUsers = dbCtx.Connection.CreateCommand(dbCtx.Transaction))
            {
                // Groups are checked first, and users only when the group check returned nothing.
                // As a result, at most one invalid name or id is reported. The same command object
                // is reused for both queries.
                if(null != groupIds)
                {
                    if (0 != groupIds.Length)
                    {
                        // The selected columns are tenant, name and id, in that order, matching
                        // the ordinals that FindInvalidMember reads.
                        cmdUsers.CommandText = string.Format(
                            @"SELECT ""TenantId"", ""Name"", ""GroupId"" FROM {0}""Groups"" WHERE {1}",
                            ConfigurationFileManager.NorneniaDbSchemaDot,
                            DBUtility.GetListConditionForIN(dbCtx.Connection, dbCtx.Transaction, groupIds));

                        msg = FindInvalidMember(norneniaUser, Nornenia.API.PrincipalType.Group, cmdUsers, differentTenantExist, notExistingMembers, userIds, groupIds);
                    }
                }
                if (string.IsNullOrEmpty(msg) && (null != userIds && 0 != userIds.Length))
                {
                    cmdUsers.CommandText = string.Format(
                            @"SELECT ""TenantId"", ""Name"", ""UserId"" FROM {0}""Users"" WHERE {1}",
                            ConfigurationFileManager.NorneniaDbSchemaDot,
                            DBUtility.GetListConditionForIN(dbCtx.Connection, dbCtx.Transaction, userIds));

                    msg = FindInvalidMember(norneniaUser, Nornenia.API.PrincipalType.User, cmdUsers, differentTenantExist, notExistingMembers, userIds, groupIds);
                }
            }
            
            // When differentTenantExist is set, the result goes only to differentTenantMsg.
            // notExistingMemberMsg then stays empty, even if notExistingMembers is also set.
            if (differentTenantExist)
            {
                differentTenantMsg = msg;
                return;
            }
            
            if (notExistingMembers)
            {
                notExistingMemberMsg = msg;
                return;
            }
        }

        /// <summary>
        /// Runs the prepared query and returns the first offending entry. In tenant mode that is
        /// the first row's name whose tenant differs from the user's. In missing mode it is the
        /// first requested id for which no row was returned. It returns an empty string when
        /// nothing qualifies.
        /// </summary>
        private string FindInvalidMember(Nornenia.API.NorneniaUser norneniaUser, Nornenia.API.PrincipalType principalType, Nornenia.DB.DBAccess.NorneniaDBCommand cmdUsers, bool differentTenantExist, bool notExistingMembers, int[] userIds, int[] groupIds)
        {
            List<int> userIdsList = new List<int>();
            List<int> groupIdsList = new List<int>();

            // Only the ids of the kind being checked are copied. The other list stays empty, so
            // the result at the end comes from that kind alone.
            if (notExistingMembers)
            {
                if (principalType == Nornenia.API.PrincipalType.User && null != userIds && 0 != userIds.Length)
                {
                    userIdsList = userIds.ToList();
                }
                if (principalType == Nornenia.API.PrincipalType.Group && null != groupIds && 0 != groupIds.Length)
                {
                    groupIdsList = groupIds.ToList();
                }
            }

            using (var dbReader = cmdUsers.ExecuteReader())
            {
                while (dbReader.Read())
                {
                    // In the loop, the tenant check takes precedence over the missing-id
                    // bookkeeping.
                    if (differentTenantExist)
                    {
                        var tenantId = DBAccess.ConvertValue<int>(dbReader, 0);
                        // A row with tenant 0 is never reported as belonging to a different
                        // tenant.
                        if (norneniaUser.TenantId != tenantId && tenantId != 0)
                        {
                            return DBAccess.GetValue<string>(dbReader, 1, "");
                        }
                    }
                    else if (notExistingMembers)
                    {
                        var id = DBAccess.ConvertValue<int>(dbReader, 2);
                        if (principalType == Nornenia.API.PrincipalType.Group)
                        {
                            // Remove takes out one occurrence for each returned row. Example:
                            // requested groups {3,8} with rows only for 3 leave {8}, and the
                            // method returns "8". A duplicate request {5,5} with one row for 5
                            // leaves "5".
                            bool removed = groupIdsList.Remove(id);
                        }
                        else if (principalType == Nornenia.API.PrincipalType.User)
                        {
                            var removed = userIdsList.Remove(id);
                        }
                    }
                }
            }
            if (notExistingMembers)
            {
                if (userIdsList.Count > 0)
                {
                    return userIdsList[0].ToString();
                }

                if (groupIdsList.Count > 0)
                {
                    return groupIdsList[0].ToString();
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Gets the value of the specified field of the User with the specified Id.
        /// </summary>
        /// <param name="UserID">The User ID.</param>
        /// <returns>Returns the field value, otherwise an empty string.</returns>
        public string GetUserFieldByID(int UserID, string FieldName)
        {
            // Any exception is logged and turned into an empty string. Callers therefore cannot
            // tell a failure from a missing user or an empty field.
            try
            {
                // The field name is put directly into the SQL text inside double quotes. An empty
                // name, or a name containing a double quote, is rejected before any query is
                // built.
                if (string.IsNullOrEmpty(FieldName) || FieldName.Contains("\""))
                {
                    Logger.Log.Error("Invalid field name '" + FieldName + "'.");
                    return "";
                }

                using (var conn = DataAccess.GetConnection())
                {
                    using (var cmd = conn.CreateCommand(null))
                    {
                        cmd.CommandText = @"SELECT """ + FieldName + @""" FROM " + ConfigurationFileManager.NorneniaDbSchemaDot + 
                            @"""Users"" WHERE ""UserId"" = ";
                        var parameterName = cmd.AddParameterIn("userId", DbType.Int32, UserID);
                        cmd.CommandText += parameterName;

                        object result = cmd.ExecuteScalar();
                        // ExecuteScalar gives null when no row has that UserId. A database NULL in
                        // the field comes back as DBNull, whose ToString is an empty string.
                        if (result == null)
                        {
                            Logger.Log.Error("Unable to find the field '" + FieldName + @"' for user with id " + UserID.ToString());
                            return "";
                        }
                        return result.ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log.Error("", ex);
                return "";
            }
        }
    }
}
