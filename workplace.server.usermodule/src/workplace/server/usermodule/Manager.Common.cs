/*
 * Looks up users, groups and tenants, imports loader components, changes tenant rows and reads
 * local login data for users. Reads either build SQL text here or take a prepared command from
 * dataAccess, then turn each result row into a UserGroup, Tenant or UserLocalLoginInfo object.
 * Tenant and login methods accept an optional connection and transaction and run their command
 * inside the context built from them. ModifyTenant and DeleteTenant commit first and only then
 * call RemoveTenantConfig for the tenant. The dataAccess field is shared by most methods and
 * supplies the schema, the prepared commands and the import routines.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using HierarchyCommon;
using Nornenia;
using Nornenia.API;
using Nornenia.API.Loader;
using Nornenia.DB; using static Nornenia.DB.DBAccess;
using wpcommon;
using workplace.AccessControlCommon;

namespace workplace.server.usermodule
{
    public partial class Manager
    {
		#region new IUserManager wrapper
		/// <summary>
		/// Builds a single query whose derived table x holds a group half, a user half, or both
		/// joined by union, and runs a case-insensitive substring search on it. A row limit is
		/// added as top(n) in the outer select on MSSQL and as FETCH NEXT inside the bracket on
		/// Oracle.
		/// </summary>
		public UserGroupList FindUsersAndGroups(string searchcriteria,
															int maxRecordCount,
															bool findgroups,
															bool findusers,
															bool includeNorneniaWorld
															)
		{
			UserGroupList pdoUGList = new UserGroupList();
			// Wraps the criteria for LIKE, so "abc" becomes "%abc%" and matches any value
			// containing abc. A % or _ typed by the caller is not escaped and also acts as a
			// wildcard.
			string searchPattern = "%" + searchcriteria + "%";

			using (NorneniaDBConnection pdbcon = DataAccess.GetConnection())
			{
				NorneniaDBCommand pdbcmd = pdbcon.CreateCommand(null, string.Empty);
				string queryWhereUser = string.Empty;
				string queryWhereGroup = string.Empty;

				string schema = dataAccess.Schema;
				#region build select
				string selectFrom = "";
				if (pdbcon.IsMSSQL)
				{
					if (maxRecordCount > 0)
					{
						// With maxRecordCount 50 this gives " select distinct top(50) x.* from (".
						// A count of 0 or less leaves out the limit.
						selectFrom += @" select distinct top(" + maxRecordCount.ToString() + @") x.* from (";
					}
					else
					{
						selectFrom = @" select distinct x.* from (";
					}
				}
				else
				{
					selectFrom = @" select distinct x.* from (";
				}

				// Group rows return DESCRIPTION as NAME and the constant 1 as USER_TYPE, so the
				// reader below classes them as groups.
				if (findgroups) selectFrom += @"select g.GROUP_ID as GROUP_ID,
										g.DESCRIPTION as NAME,
										g.DESCRIPTION as DESCRIPTION,
										1 as USER_TYPE,
										g.FULL_NAME as FULL_NAME,
										g.DISPLAY_NAME as DISPLAY_NAME
										";
						if(findgroups)
						{
							// Only USER_GROUPS rows with user_type 0 are searched, and only by
							// description.
							selectFrom += @"from " + schema + @".USER_GROUPS g
									 where ((lower(g.description) like lower(" + pdbcmd.AddParameterIn("P_SEARCH_GROUP", DbType.String, searchPattern) + @"))
									 and g.user_type = 0" + queryWhereGroup + ")";
						}
						// The closing ")" that ends each half is added with that half. This join
						// only adds the " union " between them, inside the bracket of x.
						if(findgroups & findusers)
						{
							selectFrom += " union ";
						}
						if (findusers)
						{
							// A user's NAME gets " (display_name)" appended when the name differs
							// from both display_name and full_name, e.g. "jdoe", "John", "John
							// Doe" gives "jdoe (John)". Users match on name or description.
							selectFrom += @"select u.USER_ID GROUP_ID,
										u.NAME ||(case when(u.name <> u.display_name and u.full_name<>u.name) then
												 ' ('|| u.display_name ||')' else '' end) AS NAME,
										u.DESCRIPTION as DESCRIPTION,
										u.USER_TYPE as USER_TYPE,
										u.FULL_NAME as FULL_NAME,
										u.DISPLAY_NAME as DISPLAY_NAME
									 from " + schema + @".USERS u
									 where ((lower(u.name) like lower(" + pdbcmd.AddParameterIn("P_SEARCH_USERNAME", DbType.String, searchPattern) + @")) or (lower(u.description) like lower(" +
									 pdbcmd.AddParameterIn("P_SEARCH_USERDESC", DbType.String, searchPattern) + @")) " + queryWhereUser + ")";

						}
						// The ordering and the Oracle row limit sit inside the bracket of x, so on
						// Oracle the first n rows by name are taken before the outer distinct
						// runs.
						selectFrom += (@"	order by name ");
						if (pdbcon.IsOracle && maxRecordCount > 0)
						{
							selectFrom += @"	FETCH NEXT " + maxRecordCount.ToString() + " ROWS ONLY";
						}

						selectFrom += ") x";
				#endregion

				pdbcmd.CommandText = selectFrom;
				// Disposes the command once reading has finished; the connection is disposed by
				// the outer using.
				using (pdbcmd)
				{
					using (IDataReader pdor = pdbcmd.ExecuteReader())
					{
						// Ordinals are looked up once before the loop; DISPLAY_NAME is read by
						// name on each row instead.
						int colGroupID = pdor.GetOrdinal("GROUP_ID");
						int colName = pdor.GetOrdinal("NAME");
						int colDescription = pdor.GetOrdinal("DESCRIPTION");
						int colUType = pdor.GetOrdinal("USER_TYPE");
						int colfullname = pdor.GetOrdinal("FULL_NAME");
						while (pdor.Read())
						{
							UserGroup ug = new UserGroup();
							ug.userGroupID = Nornenia.DB.DBAccess.ConvertValue<int>(pdor, colGroupID, 0);
							ug.userGroupName = Nornenia.DB.DBAccess.ConvertValue<string>(pdor, colName, "");
							ug.userGroupDescription = Nornenia.DB.DBAccess.ConvertValue<string>(pdor, colDescription, "");
							// USER_TYPE 0 maps to User and any other value maps to Group, so a
							// user row with a non-zero USER_TYPE is also returned as a Group.
							ug.userType = Nornenia.DB.DBAccess.ConvertValue<int>(pdor, colUType, 0) == 0 ? UserType.User : UserType.Group;
							ug.fullName = Nornenia.DB.DBAccess.ConvertValue<string>(pdor, colfullname, "");
							ug.displayName = Nornenia.DB.DBAccess.ConvertValue<string>(pdor, "DISPLAY_NAME", "");
							// Drops the user whose ID is 1; a group with ID 1 is still kept.
							if (ug.userType != UserType.User || ug.userGroupID != 1)
							{
								// The group named nornenia_everyone_world, compared case-insensitively,
								// is left out unless includeNorneniaWorld is set.
								if (includeNorneniaWorld ||
									(!includeNorneniaWorld && (ug.userGroupName.ToLower() != "nornenia_everyone_world")))
								{
									pdoUGList.Add(ug);
								}
							}
						}
						pdor.Close();
					}
				}
			}

			return pdoUGList;
		}

        /// <summary>
        /// Pages through users and groups with the prepared command from CmdListUsersGroups,
        /// filling the NAME, FIRSTROWNO and LASTROWNO parameters, and sorts each row into User,
        /// Group, Predefined or Tenant.
        /// </summary>
        public List<UserGroup> ListUsersGroups(int tenantId, string pattern, SearchUserType type, int userId, int pageSize, int pageNumber)
        {
            List<UserGroup> items = new List<UserGroup>();

            // Initialisierung von pattern setzt voraus, dass die Parameter
            // wildcard-freundlich sind, also z.B. _ gegen % ersetzt wurden
            // und die Suche mit like anstelle von = erfolgt.
            if (string.IsNullOrEmpty(pattern))
            {
                // A null or empty pattern becomes "%", which matches every name.
                pattern = "%";
            }
            // All is swapped for SearchAlways before the command is built, so the command builder
            // never receives All.
            if (type == SearchUserType.All)
                type = SearchUserType.SearchAlways;

            // Paging is turned off only when both pageSize and pageNumber are 0, giving rows 0 to
            // Int32.MaxValue. With pageSize 20 and pageNumber 3 the bounds are 41 and 61. With
            // pageSize 0 and pageNumber 2 both bounds are 1.
            int firstrowonpage = (pageSize == 0 && pageNumber == 0) ? 0 : ((pageNumber - 1) * pageSize) + 1;
            int lastrowonpage = (pageSize == 0 && pageNumber == 0) ? Int32.MaxValue : (pageNumber * pageSize) + 1;

            using (NorneniaDBConnection con = DataAccess.GetConnection())
            {
                using (NorneniaDBCommand cmd = dataAccess.CmdListUsersGroups(con, type, userId, tenantId))
                {
                    cmd.SetParameter("NAME", pattern);
                    cmd.SetParameter("FIRSTROWNO", firstrowonpage);
                    cmd.SetParameter("LASTROWNO", lastrowonpage);

                    using (IDataReader dr = cmd.ExecuteReader())
                    {

                        while (dr.Read())
                        {
                            UserGroup item = new UserGroup();
                            // Columns are read by position: 0 id, 1 display name, 2 object type
                            // text, 3 group type, 4 predefined flag.
                            item.ID = dr.ConvertValue<int>(0);
                            item.displayName = dr.GetValue(1, "");

                            var txType = dr.GetValue(2, "");
                            // The type text is compared without regard to case against the name of
                            // WPObjectType.USER. Matching rows become User and their Predefined
                            // flag is never set.
                            if (string.Equals(txType, WPCommon.WPObjectType.USER.ToString(), StringComparison.InvariantCultureIgnoreCase))
                            {
                                item.userType = UserType.User;
                            }
                            else
                            {
                                var ugType = dr.ConvertValue<int>(3);
                                // Passes 1 as the fallback value, so a row without a usable flag
                                // counts as predefined.
                                var predefined = dr.ConvertValue<int>(4, 1);
                                // Group type 0 yields Predefined or Group depending on the flag.
                                // Any other group type yields Tenant, and Predefined still copies
                                // the flag.
                                if (ugType == 0) // global
                                {
                                    item.Predefined = predefined == 1;
                                    if (item.Predefined)
                                        item.userType = UserType.Predefined;
                                    else
                                        item.userType = UserType.Group;
                                }
                                else
                                {
                                    item.userType = UserType.Tenant; // predefined not possible for tenant
                                    item.Predefined = predefined == 1;
                                }
                            }
                            items.Add(item);
                        }
                    }
                }
            }

            return items;
        }

        #endregion

        #region import
        /// <summary>
        /// Casts the component to Tenant, so any other component type throws InvalidCastException
        /// before anything is written.
        /// </summary>
        public void ImportTenant(DBConnectionLogger con, IDbTransaction trans, string schema, IComponent component, NorneniaUser currentUser = null, LoaderImportArguments loaderImportArguments = null)
        {
            AccessControlCommon.Tenant tenant = (AccessControlCommon.Tenant)component;
            dataAccess.ImportTenant(con, trans, schema, tenant);
        }

        /// <summary>
        /// Casts to UserGroup and passes loaderImportArguments on to the data layer. The tenant and
        /// member imports do not pass it on.
        /// </summary>
        public void ImportUserGroup(DBConnectionLogger con, IDbTransaction trans, string schema, IComponent component, NorneniaUser currentUser = null, LoaderImportArguments loaderImportArguments = null)
        {
            UserGroup group = (UserGroup)component;
            dataAccess.ImportUserGroup(con, trans, schema, group, loaderImportArguments);
        }
        #endregion

        #region group member

        public GroupMemberList GetGroupMemberList()
        {
            return dataAccess.GetGroupMemberList();
        }
        /// <summary>
        /// Casts to GroupMember and writes it inside the caller's connection and transaction.
        /// </summary>
        public void ImportGroupMember(DBConnectionLogger con, IDbTransaction trans, string schema, IComponent component, NorneniaUser currentUser = null, LoaderImportArguments loaderImportArguments = null)
        {
            GroupMember groupMember = (GroupMember)component;
            dataAccess.ImportGroupMember(con, trans, schema, groupMember);
        }

        #endregion

        #region helpers
        /// <summary>
        /// Read-only access to the synchSource field.
        /// </summary>
        public SynchSource Synchsource
        {
            get
            {
                return synchSource;
            }
        }
        #endregion      //end of helpers

        #region tenants

        /// <summary>
        /// Loads one tenant by id or, when no id is given, by name. When nothing matches, get set
        /// to true throws TenantNotFoundException and false returns null. Giving neither id nor
        /// name throws ArgumentException.
        /// </summary>
        public AccessControlCommon.Tenant GetOrFindTenant(bool get, int? tenantId = null, string name = null, NorneniaDBConnection connection = null, IDbTransaction transaction = null)
        {
            if (!tenantId.HasValue && name == null)
                throw new ArgumentException("Either id or name must have a value!");

            // The caller's connection and transaction are handed to CreateOrShareConnection, and
            // the command runs in the connection and transaction of the context it returns.
            using (var context = ConfigurationFileManager.CreateOrShareConnection(connection, transaction, false))
            {
                using (var cmd = context.Connection.CreateCommand(context.Transaction))
                {
                    cmd.CommandText = @"select ID, NAME, INTERNAL_ID, COMPONENT_ID, DEFAULT_ARCHIVE_ID from " + ConfigurationFileManager.NorneniaDbSchemaDot + "IP_TENANTS where ";
                    if (tenantId.HasValue)
                        cmd.CommandText += " ID=" + cmd.AddParameterIn("ID", System.Data.DbType.Int32, tenantId, 100);
                    else
                        cmd.CommandText += " NAME=" + cmd.AddParameterIn("NAME", System.Data.DbType.AnsiString, name, 100);
                    using (var dr = cmd.ExecuteReader())
                    {
                        // Only the first matching row is read.
                        if (dr.Read())
                            return new AccessControlCommon.Tenant()
                            {
                                Id = dr.ConvertValue<int>(0, 0),
                                Name = dr.ConvertValue<string>(1, ""),
                                InternalID = dr.ConvertValue<string>(2, ""),
                                ComponentID = dr.ConvertValue<string>(3, ""),
                                DefaultArchiveId = dr.ConvertValue<short>(4, (short)0)
                            };
                        else
                        {
                            if (get)
                            {
                                throw new TenantNotFoundException($"Tenant {tenantId} not found");
                            }
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Delegates to the static ListAllTenants with the same arguments.
        /// </summary>
        public AccessControlCommon.TenantList GetAllTenants(int? tenantId = null, NorneniaDBConnection connection = null, IDbTransaction transaction = null)
        {
            return ListAllTenants(tenantId, connection, transaction);
        }

        /// <summary>
        /// Static, so it can be called without a Manager. Lists every tenant, or only the one with
        /// tenantId when it has a value. STATUS is cast directly to ComponentStatus.
        /// </summary>
        public static AccessControlCommon.TenantList ListAllTenants(int? tenantId = null, NorneniaDBConnection connection = null, IDbTransaction transaction = null)
        {
            var list = new AccessControlCommon.TenantList();
            using (var context = ConfigurationFileManager.CreateOrShareConnection(connection, transaction, false))
            {
                using (var cmd = context.Connection.CreateCommand(context.Transaction, null))
                {

                    var commandText = string.Format(@"select distinct ID, NAME, INTERNAL_ID, COMPONENT_ID, PREDEFINED, STATUS, DEFAULT_ARCHIVE_ID from {0}.IP_TENANTS", ConfigurationFileManager.NorneniaDbSchema);
                    if (tenantId.HasValue)
                        commandText += string.Format(@" where ID = {0}", cmd.AddParameterIn("ID", System.Data.DbType.Int32, tenantId.Value));
                    cmd.CommandText = commandText;
                    using (var dr = cmd.ExecuteReader())
                    {
                        while (dr.Read())
                            list.Add(new AccessControlCommon.Tenant()
                            {
                                Id = dr.ConvertValue<int>(0, 0),
                                Name = dr.ConvertValue<string>(1, ""),
                                InternalID = dr.ConvertValue<string>(2, ""),
                                ComponentID = dr.ConvertValue<string>(3, ""),
                                predefined = dr.ConvertValue(4, false),
                                Status = (ComponentStatus)dr.ConvertValue<int>(5, 0),
                                DefaultArchiveId = dr.ConvertValue<short>(6, (short)0),
                            });
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Updates NAME and COMPONENT_ID of the tenant row with the given id. A supplied connection
        /// is wrapped with its transaction; otherwise a new context is opened on
        /// NorneniaDbConnection. RemoveTenantConfig runs only after Commit, so it is skipped if the
        /// update or the commit throws.
        /// </summary>
        public void ModifyTenant(int tenantId, string name, string componentId, NorneniaDBConnection connection = null, IDbTransaction transaction = null)
        {
            var shareConnection = connection != null;
            var context = shareConnection ? DBContext.CreateExternalDBContext(connection, transaction) : DBContext.CreateOwnDBContext(ConfigurationFileManager.NorneniaDbConnection, true);
            try
            {
                using (var builder = context.Connection.CreateUpdate(context.Transaction, TabIpTenants.TableName))
                {
                    builder.AddSet(TabIpTenants.NAME, name);
                    builder.AddSet(TabIpTenants.COMPONENT_ID, componentId);
                    builder.AddCondition(TabIpTenants.ID, "=", tenantId);
                    var result = builder.Execute();

                    context.Commit();

                    RemoveTenantConfig(tenantId);
                }
            }
            finally
            {
                // Disposes the context even when the update or commit throws.
                context?.Dispose();
            }
        }

        /// <summary>
        /// Deletes the tenant row by id, using the same context choice and the same
        /// commit-then-RemoveTenantConfig order as ModifyTenant.
        /// </summary>
        public void DeleteTenant(int tenantId, NorneniaDBConnection connection = null, IDbTransaction transaction = null)
        {
            var shareConnection = connection != null;
            using (var context = shareConnection ? DBContext.CreateExternalDBContext(connection, transaction) : DBContext.CreateOwnDBContext(ConfigurationFileManager.NorneniaDbConnection, true))
            {
                using (var builder = context.Connection.CreateDelete(context.Transaction, TabIpTenants.TableName))
                {
                    builder.AddCondition(TabIpTenants.ID, "=", tenantId);
                    var result = builder.Execute();

                    context.Commit();

                    RemoveTenantConfig(tenantId);
                }
            }
        }
        /// <summary>
        /// Returns the tenant for a hierarchy id. If several rows come back the last one wins, and
        /// null is returned when there are none.
        /// </summary>
        public AccessControlCommon.Tenant GetDepartmentForHierarchy(int hierarchyID)
        {
            using (NorneniaDBConnection con = DataAccess.GetConnection())
            using (NorneniaDBCommand cmd = dataAccess.CmdGetDepartmentForHierarchy(con))
            {
                cmd.ParametersNornenia["P_HIERARCHYID"].Value = hierarchyID;
                AccessControlCommon.Tenant pdoTenant = null;

                using (IDataReader dr = cmd.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        pdoTenant = new AccessControlCommon.Tenant();
                        pdoTenant.Name = dr.GetValue<string>("NAME");
                        pdoTenant.Id = dr.ConvertValue<int>("ID");
                    }
                }
                return pdoTenant;
            }
        }

        /// <summary>
        /// Like GetDepartmentForHierarchy but keyed on a repository item id. Empty string and 0 are
        /// the fallbacks for name and id.
        /// </summary>
        public AccessControlCommon.Tenant GetDepartmentForRepositoryItem(int repositoryID)
        {
            using (NorneniaDBConnection con = DataAccess.GetConnection())
            {
                AccessControlCommon.Tenant pdoTenant = null;

                using (NorneniaDBCommand cmd = dataAccess.CmdGetDepartmentForRepItem(con))
                {
                    cmd.ParametersNornenia["P_REPID"].Value = repositoryID;

                    using (IDataReader dr = cmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            pdoTenant = new AccessControlCommon.Tenant();
                            pdoTenant.Name = dr.ConvertValue<string>("NAME", "");
                            pdoTenant.Id = dr.ConvertValue<int>("ID", 0);
                        }
                    }
                }
                return pdoTenant;
            }
        }

        /// <summary>
        /// Fills a DataSet table named TENANTS from the prepared command and returns it as the
        /// first table of the set.
        /// </summary>
        public DataTable GetAllTenantsTable()
        {
            using (NorneniaDBConnection con = DataAccess.GetConnection())
            using (NorneniaDBCommand cmd = dataAccess.CmdGetAllTenants(con))
            {
                DataSet ds = new DataSet();

                NorneniaDBDataAdapter da = new NorneniaDBDataAdapter(cmd);
                da.Fill(ds, "TENANTS");

                return ds.Tables[0];
            }

        }

        /// <summary>
        /// Inserts a tenant and returns its new id, or -1 when the ID output parameter comes back
        /// null or DBNull. A context the method opens itself uses DefaultArchiveDbConnectionLogger.
        /// Errors are logged and rethrown.
        /// </summary>
        public int AddTenant(string name, string componentId, DBConnectionLogger connection = null, IDbTransaction transaction = null)
        {
            var shareConnection = connection != null;

            using (var context = shareConnection ? DBContextLogger.CreateExternalDBContext(connection, transaction) : DBContextLogger.CreateOwnDBContext(ConfigurationFileManager.DefaultArchiveDbConnectionLogger, true))
            {
                try
                {
                    using (DBCommandLogger cmd = dataAccess.CmdCreateTenant(context.Connection))
                    {
                        cmd.Transaction = context.Transaction;
                        cmd.SetParameter("NAME", name);
                        cmd.SetParameter("COMPONENT_ID", componentId);
                        // INTERNAL_ID is generated from "Tenant" and "NAME:" plus the tenant name,
                        // so the same name yields the same inputs.
                        cmd.SetParameter("INTERNAL_ID", Utilities.GenerateInternalID("Tenant", "NAME:" + name));

                        cmd.ExecuteNonQuery();
                        object oNewID = cmd.GetParameterValueEx("ID");

                        // Commit happens before the new id is checked, so the row stays committed
                        // even when -1 is returned.
                        context.Commit();

                        if (oNewID == null || oNewID == DBNull.Value)
                            return -1;

                        return Convert.ToInt32(oNewID);
                    }
                }
                catch (Exception exc)
                {
                    wpcommon.Logger.Log.Error("ManagerUserDB->AddTenant", exc);
                    throw;
                }
            }
        }

        /// <summary>
        /// Shared select list for login data. Its column order is the positional order
        /// ReadLocalLoginInfo reads, and it ends after the table name so callers append a WHERE
        /// clause. The schema is read from dataAccess each time the property is used.
        /// </summary>
        string SchemaPrefix => @"SELECT USER_ID, EMAIL_CONFIRMED, LOCKOUT_ENABLED,LOCKOUT_END_DATE_UTC, PASSWORD_HASH, SECURITY_STAMP, TWO_FACTOR_ENABLED, FAILED_COUNTER, LOGIN_TOKEN, CREATOR, CREATION_DATE, RECOVERY_CODES, SHARED_KEY
                                              From " + dataAccess.Schema + ".users ";

        /// <summary>
        /// Maps columns 0 to 12 by position. The byte flags count as true only when they equal 1.
        /// </summary>
        static UserLocalLoginInfo ReadLocalLoginInfo(IDataReader reader)
        {
            return new UserLocalLoginInfo
            {
                UserId = reader.ConvertValue<int>(0),
                EmailConfirmed = reader.ConvertValue<byte>(1) == 1,
                LockoutEnabled = reader.ConvertValue<byte>(2) == 1,
                LockoutEnd = reader.GetValue<DateTime>(3),
                PasswordHash = reader.GetValue<string>(4),
                SecurityStamp = reader.GetValue<string>(5),
                TwoFactorEnabled = reader.ConvertValue<byte>(6) == 1,
                AccessFailedCount = reader.ConvertValue<int>(7),
                LoginToken = reader.GetValue<string>(8),
                CreatorId = reader.ConvertValue<int>(9),
                CreationDate = reader.ConvertValue<DateTime>(10),
                TwoFactorRecoveryCodes = reader.GetValue<string>(11),
                TwoFactorKey = reader.GetValue<string>(12),
            };
        }
        /// <summary>
        /// Returns login data for several user ids in a single query. An empty array returns an
        /// empty list without querying; a null array does not take that early return, because
        /// null?.Any() compared to false is false.
        /// </summary>
        public List<UserLocalLoginInfo> GetUserLocalLoginInfos(int[] userIds, NorneniaDBConnection connection = null, IDbTransaction transaction = null)
        {
            var infos = new List<UserLocalLoginInfo>();
            if (userIds?.Any() == false)
                return infos;
            using (var context = ConfigurationFileManager.CreateOrShareConnection(connection, transaction, false))
            {
                using (var cmd = context.Connection.CreateCommand(context.Transaction))
                {
                    // The WHERE condition over the ids is built by DBUtility.GetListConditionForIN
                    // from the same connection and transaction.
                    cmd.CommandText = string.Format(SchemaPrefix + @"WHERE {0}", DBUtility.GetListConditionForIN(context.Connection, context.Transaction, userIds));
                    using (var dr = cmd.ExecuteReader())
                    {
                        while (dr.Read())
                            infos.Add(ReadLocalLoginInfo(dr));
                    }
                }
            }
            return infos;
        }

        // get user info for login by user id
        public UserLocalLoginInfo GetUserLocalLoginInfo(int userId, NorneniaDBConnection connection = null, IDbTransaction transaction = null)
        {
            // Returns the login data of one user, or null when no row has that user_id.
            using (var context = ConfigurationFileManager.CreateOrShareConnection(connection, transaction, false))
            {
                using (var cmd = context.Connection.CreateCommand(context.Transaction))
                {
                    // The id is bound as the Int32 parameter P_UserID instead of being put into
                    // the SQL text.
                    cmd.CommandText = string.Format(SchemaPrefix + @"WHERE user_id = {0}",
                        cmd.AddParameterIn("P_UserID", System.Data.DbType.Int32, userId));
                    using (var dr = cmd.ExecuteReader())
                        if (dr.Read())
                            return ReadLocalLoginInfo(dr);
                }
            }
            return null;
        }

        #endregion
    }
}
