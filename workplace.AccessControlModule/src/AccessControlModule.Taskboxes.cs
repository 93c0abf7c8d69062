/*
 * Provides the access-control module's queries and updates for ACL lists, taskbox access,
 * repository permission data and custom actions, most of them running commands built by
 * _dataaccess. Methods that open their own connection from _dataaccess.Connection dispose it by
 * using; ReadCustomColValues and GetShareId use a connection passed in by the caller. Both taskbox
 * readers get one row per user or group and setting, and fold the rows that share an id into one
 * UserGroup object. The taskbox writers reuse one command per batch inside a transaction and reach
 * Commit only when no step threw. ReadCustomColValues and GetShareId build SQL against a
 * repository's table and select its row by a primary key clause that the repository supplies.
 */
#region USING
using System;
using System.Linq;
using System.Collections.Generic;
using System.Data;
using Nornenia.API;
using Nornenia.DB; using static Nornenia.DB.DBAccess;
using Nornenia.Security;
using wpcommon;
using HierarchyCommon;
using HierarchyModule;
using workplace.plugin;
#endregion


namespace workplace.AccessControlModule
{
	/// <summary>
	/// Implementation of AccessControlModule.
	/// </summary>
	public partial class AccessControlModule : IModuleModel
	{
		/// <summary>
		/// For each name the command returns, looks up the ACL named "READ-ONLY*^" plus that name
		/// and collects its id. Names with no matching ACL are skipped, so the list can hold fewer
		/// ids than there were rows. A null ACLNAME becomes an empty string, so the lookup uses the
		/// prefix alone.
		/// </summary>
		public List<int> GetReadOnlyAcls()
		{
			var aclList = new List<int>();
			using (var objCon = _dataaccess.Connection)
			{
				using (var objCmd = _dataaccess.CmdGetReadOnlyAcls(objCon))
				{
					using (var dataReader = objCmd.ExecuteReader())
					{
						while (dataReader.Read())
						{
							var aclName = !dataReader.IsDBNull(dataReader.GetOrdinal("ACLNAME"))
											? dataReader["ACLNAME"].ToString()
											: string.Empty;
							var acl = GetAclInfoByName("READ-ONLY*^" + aclName, null, null, 1);
							if (acl != null)
							{
								aclList.Add(acl.aclId);
							}
						}
						return aclList;
					}
				}
			}
		}

		/// <summary>
		/// Runs two commands with the same filters on one connection: a count of every match, then
		/// a fill of just the requested page. The total is attached to the returned table so
		/// callers can work out the page count without a second call.
		/// </summary>
		public DataTable GetAclListByName(int tenantId, string namePrefix, string aclType, string aclPrivate, bool onlyForShare, int userId, int page, int pageSize)
		{
			// top is the number of rows skipped before the page. For example, page 3 with pageSize
			// 20 gives (3 - 1) * 20 = 40, and page 0 or 1 gives 0.
			var top = (page <= 1 ? 0 : (page - 1) * pageSize);
			int count = 0;
			using (var con = _dataaccess.Connection)
			{
				var ds = new DataSet();
				using (var cmdcount = _dataaccess.CmdAclListByNameCount(con, namePrefix, aclType, aclPrivate, onlyForShare, userId))
				{
					cmdcount.SetParamValue("tenantId", tenantId);
					count = Convert.ToInt32(cmdcount.ExecuteScalar());
				}
				using (var cmd = _dataaccess.CmdAclListByName(con, namePrefix, aclType, aclPrivate, onlyForShare, userId))
				{
					cmd.SetParamValue("tenantId", tenantId);
					var da = new NorneniaDBDataAdapter(cmd);
					da.Fill(ds, top, pageSize, "ACL");
				}
				// This count covers all matching rows, not only the rows on the page that was
				// filled.
				ds.Tables[0].ExtendedProperties.Add("totalcount", count);
				return ds.Tables[0];

			}
		}

		
		/// <summary>
		/// Declares the column schema before filling, so the returned table has typed columns even
		/// when the ACL has no assigned users or groups. Fill maps the query's columns into
		/// ASSIGNUSR by name.
		/// </summary>
		public DataTable GetUsersAndGroupsAssignedToAcl(int aclId)
		{
			using (var con = _dataaccess.Connection)
			{
				var ds = new DataSet();
				var dt = new DataTable("ASSIGNUSR");
				DataColumn dcUseerGroupId = dt.Columns.Add("USRGRPID", Type.GetType("System.Int32"));
				DataColumn dcUseerGroupName = dt.Columns.Add("USRGRPNM", Type.GetType("System.String"));
				DataColumn dcUserType = dt.Columns.Add("USERTYPE", Type.GetType("System.Int32"));
				dt.Columns.Add("USERNAME", Type.GetType("System.String"));
				ds.Tables.Add(dt);

				var da = new NorneniaDBDataAdapter(_dataaccess.CmdAclUsersAndGroups(con));
				da.SelectCommand.SetParamValue("aclId", aclId);
				da.Fill(ds, "ASSIGNUSR");

				return ds.Tables[0];
			}
		}

		#region Taskbox methods

		/// <summary>
		/// The query returns one row per user and setting name. The loop depends on each user's
		/// rows being adjacent: a UserGroup is created only when USRID differs from the previous
		/// row's id, and later rows for that user only set flags. Setting names other than the two
		/// taskbox ones are ignored.
		/// </summary>
		public AccessControlCommon.UserGroupList GetOtherUsersTaskboxes(int userID)
		{
			var result = new AccessControlCommon.UserGroupList();

			using (var dbConn = _dataaccess.Connection)
			{
				using (var dbCmd = _dataaccess.CmdGetOtherUsersTaskboxes(dbConn))
				{
					dbCmd.SetParamValue("@userId", userID);
					using (var dataReader = dbCmd.ExecuteReader())
					{
						// get only not nested users
						AccessControlCommon.UserGroup user = null;
						int prevUserId = 0;
						while (dataReader.Read())
						{
							int userId = !dataReader.IsDBNull(dataReader.GetOrdinal("USRID")) ? Convert.ToInt32(dataReader["USRID"]) : 0;
							// create only new user object
							if (prevUserId != userId)
							{
								user = new AccessControlCommon.UserGroup();
								user.userGroupID = userId;
								user.userGroupName = !dataReader.IsDBNull(dataReader.GetOrdinal("USRLOGNAM")) ? dataReader["USRLOGNAM"].ToString() : string.Empty;
								user.userGroupDescription = !dataReader.IsDBNull(dataReader.GetOrdinal("USRDESC")) ? dataReader["USRDESC"].ToString() : string.Empty;
								user.userType = AccessControlCommon.UserType.User;
								user.fullName = !dataReader.IsDBNull(dataReader.GetOrdinal("FULLNAME")) ? dataReader["FULLNAME"].ToString() : string.Empty;
								user.FirstName = !dataReader.IsDBNull(dataReader.GetOrdinal("USRNAME")) ? dataReader["USRNAME"].ToString() : string.Empty;
								user.LastName = !dataReader.IsDBNull(dataReader.GetOrdinal("USRLASTNAME")) ? dataReader["USRLASTNAME"].ToString() : string.Empty;
								// The Int16 deletion state is turned into the enum through its
								// numeric string form.
								user.Deleted = (UserDeletionState)Enum.Parse(typeof(UserDeletionState), (ConvertValue<Int16>(dataReader, "USRDELETED")).ToString());
							}
							// read next user
							if (dataReader["settingsNAME"].ToString() == "taskboxUserRead")
							{
								// A null settingsVALUE counts as false; otherwise the value is
								// converted to bool.
								user.userSettings.openTaskboxAllowed = ((!dataReader.IsDBNull(dataReader.GetOrdinal("settingsVALUE"))) && (Convert.ToBoolean(dataReader["settingsVALUE"])));
							}
							else if (dataReader["settingsNAME"].ToString() == "taskboxUserDone")
							{
								user.userSettings.finishTaskboxAllowed = ((!dataReader.IsDBNull(dataReader.GetOrdinal("settingsVALUE"))) && (Convert.ToBoolean(dataReader["settingsVALUE"])));
							}

							// The object is added to the list on its first row. Later rows change
							// that same object, so flags set after it is added still show up in
							// the result.
							if (prevUserId != userId)
							{
								result.Add(user);
								prevUserId = userId;
							}
						}
						return result;
					}
				}
			}
		}

		/// <summary>
		/// Folds consecutive rows per USRGRPID into one entry, in the same way as
		/// GetOtherUsersTaskboxes. Here each entry can be a user or a group.
		/// </summary>
		public AccessControlCommon.UserGroupList GetAssignedUserGroups2Taskbox(int taskboxUserID)
		{
			var result = new AccessControlCommon.UserGroupList();

			using (var dbConn = _dataaccess.Connection)
			{
				using (var dbCmd = _dataaccess.CmdGetAssignedUserGroups2Taskboxes(dbConn))
				{
					dbCmd.SetParamValue("@userId", taskboxUserID);
					using (var dataReader = dbCmd.ExecuteReader())
					{
						// get only not nested users
						AccessControlCommon.UserGroup userGroup = null;
						int prevUserGroupId = 0;
						while (dataReader.Read())
						{
							int userGroupId = !dataReader.IsDBNull(dataReader.GetOrdinal("USRGRPID")) ? Convert.ToInt32(dataReader["USRGRPID"]) : 0;
							// create only new user object
							if (prevUserGroupId != userGroupId)
							{
								userGroup = new AccessControlCommon.UserGroup();
								userGroup.userGroupID = userGroupId;
								userGroup.userGroupName = !dataReader.IsDBNull(dataReader.GetOrdinal("USRGRPNM")) ? dataReader["USRGRPNM"].ToString() : string.Empty;
								userGroup.userGroupDescription = !dataReader.IsDBNull(dataReader.GetOrdinal("USRGRPDESC")) ? dataReader["USRGRPDESC"].ToString() : string.Empty;
								// USERTYPE 0 maps to User and any other value maps to UserGroup,
								// mirroring the 0/1 that SetTaskboxAccess writes.
								userGroup.userType = Convert.ToInt32(dataReader["USERTYPE"]) == 0 ? AccessControlCommon.UserType.User : AccessControlCommon.UserType.UserGroup;
								userGroup.fullName = !dataReader.IsDBNull(dataReader.GetOrdinal("FULLNAME")) ? dataReader["FULLNAME"].ToString() : string.Empty;
								userGroup.Deleted = (UserDeletionState)Enum.Parse(typeof(UserDeletionState), (ConvertValue<Int16>(dataReader, "USRDELETED")).ToString());
							}
							// read next user
							if (dataReader["settingsNAME"].ToString() == "taskboxUserRead")
							{
								userGroup.userSettings.openTaskboxAllowed = ((!dataReader.IsDBNull(dataReader.GetOrdinal("settingsVALUE"))) && (Convert.ToBoolean(dataReader["settingsVALUE"])));
							}
							else if (dataReader["settingsNAME"].ToString() == "taskboxUserDone")
							{
								userGroup.userSettings.finishTaskboxAllowed = ((!dataReader.IsDBNull(dataReader.GetOrdinal("settingsVALUE"))) && (Convert.ToBoolean(dataReader["settingsVALUE"])));
							}

							if (prevUserGroupId != userGroupId)
							{
								result.Add(userGroup);
								prevUserGroupId = userGroupId;
							}
						}
						return result;
					}
				}
			}
		}

		/// <summary>
		/// Replaces the whole access list of a taskbox user. All settings rows with that UsrId are
		/// deleted first, and then two rows, read and done, are written for each entry that has at
		/// least one flag set. An entry with both flags false gets no rows and so ends up with no
		/// access. Any non-1 return value throws before Commit, so the delete and the earlier
		/// writes are not committed.
		/// </summary>
		public void SetTaskboxAccess(int taskboxUserID, AccessControlCommon.UserGroupList taskBoxAccess)
		{
			var result = new AccessControlCommon.UserGroupList();

			using (var dbCon = _dataaccess.Connection)
			{
				using (IDbTransaction transaction = dbCon.BeginTransaction())
				{
					// The delete runs inside the same transaction, so a failure in the later
					// writes is not committed together with the removal of the old rows.
					var deleteSettingsQuery = string.Format(@"DELETE FROM [{0}].[settings] WHERE UsrId={1}", _dataaccess.DefaultSchema, taskboxUserID);
					using (var cmdDeleteTaskboxUserSettings = dbCon.CreateCommand(transaction, deleteSettingsQuery))
					{
						cmdDeleteTaskboxUserSettings.ExecuteNonQuery();
					}
					// set new settings for selected user groups
					using (NorneniaDBCommand dbCmd = _dataaccess.CmdSetTaskboxAccess(dbCon))
					{
						// @id is set once outside the loop. Each entry then overwrites only the
						// user type, id, setting name and value before it executes.
						dbCmd.Transaction = transaction;
						dbCmd.SetParamValue("@id", taskboxUserID); // selected taskbox id
																   // go thought all assigned users groups
						foreach (var userGroup in taskBoxAccess)
						{
							// don't do anything if user group is not allowed readTaskboxAllowed nor doneTaskboxAllowed
							if (!(userGroup.userSettings.finishTaskboxAllowed) && !(userGroup.userSettings.openTaskboxAllowed))
							{
								continue;
							}

							// 1 marks a group and 0 marks a user, matching how
							// GetAssignedUserGroups2Taskbox reads USERTYPE.
							dbCmd.SetParamValue("@usertype", (userGroup.userType == AccessControlCommon.UserType.UserGroup) ? 1 : 0);
							dbCmd.SetParamValue("@typeid", userGroup.userGroupID);
							// add read permission
							dbCmd.SetParamValue("@settingsName", "taskboxUserRead");
							// For example, openTaskboxAllowed true and finishTaskboxAllowed false
							// write taskboxUserRead = 1 and then taskboxUserDone = 2.
							dbCmd.SetParamValue("@settingsValue", (userGroup.userSettings.openTaskboxAllowed) ? 1 : 2); // 1 - TRUE, 2 - FALSE
							var i = dbCmd.ExecuteNonQuery();
							// The command's return value is read after each execution; only 1
							// counts as success.
							var resultValue = Convert.ToInt32(dbCmd.GetParameterValueEx("ReturnValue"));
							if (resultValue != 1)
								throw new ApplicationException("Cannot remove user : " + taskboxUserID.ToString() + " from user group : " + userGroup.userGroupID.ToString());

							// add done permission
							dbCmd.SetParamValue("@settingsName", "taskboxUserDone");
							dbCmd.SetParamValue("@settingsValue", (userGroup.userSettings.finishTaskboxAllowed) ? 1 : 2); // 1 - TRUE, 2 - FALSE
							dbCmd.ExecuteNonQuery();
							resultValue = Convert.ToInt32(dbCmd.GetParameterValueEx("ReturnValue"));
							if (resultValue != 1)
								throw new ApplicationException("Cannot remove user : " + taskboxUserID.ToString() + " from user group : " + userGroup.userGroupID.ToString());
						}
					}
					transaction.Commit();
				}
			}
		}

		public void RemoveUserFromTaskbox(int taskboxUserID, AccessControlCommon.UserGroupList userGroups2Remove)
		{
			var result = new AccessControlCommon.UserGroupList();

			using (var dbCon = _dataaccess.Connection)
			{
				using (IDbTransaction transaction = dbCon.BeginTransaction())
				{
					// create user group list with selected user groups
					using (NorneniaDBCommand dbCmd = _dataaccess.CmdRemoveUGFromTaskbox(dbCon))
					{
						dbCmd.Transaction = transaction;
						dbCmd.SetParamValue("@id", taskboxUserID); // selected taskbox id
																   // go thought all assigned users groups
						foreach (var userGroup in userGroups2Remove)
						{
							dbCmd.SetParamValue("@usertype", (userGroup.userType == AccessControlCommon.UserType.UserGroup) ? 1 : 0);
							dbCmd.SetParamValue("@typeid", userGroup.userGroupID);
							int affectedRows = dbCmd.ExecuteNonQuery();
						}
					}
					transaction.Commit();
				}
			}
		}
		#endregion

		#region Masterdata methods

		/// <summary>
		/// Hands back the services object from HierarchyModule unchanged.
		/// </summary>
		internal static HierarchyModule.Services AccessControlModuleGetServices()
		{
			var result = HierarchyModule.HierarchyModule.GetServices();

			return result;
		}

		#endregion

		/// <summary>
		/// Exposes the module's data-access object to other code.
		/// </summary>
		public DataAccess Dataaccess => _dataaccess;

		/// <summary>
		/// Read custom column values for custom permission set.
		/// </summary>
		public List<NameValue> ReadCustomColValues(NorneniaDBConnection dbcon, Repository rep, List<NameValueEx> pkValues, out int docCreatorId)
		{
			// Builds the column list for the query. inf_docCreatorId comes first when the
			// repository has it, followed by the custom permission columns, skipping any that
			// match inf_docCreatorId case-insensitively. For example, custom columns [A,
			// inf_docCreatorId, B] with the creator column present give "inf_docCreatorId, A, B".
			var result = new List<NameValue>();
			docCreatorId = 0;
			string fieldNames = "";
			if (rep.docCreatorIdColumnExists)
			{
				fieldNames = "inf_docCreatorId";              //Document owner column
			}

			if (rep.SecurityMode == RepositorySecurityMode.CustomRepositoryPermission)
			{
				foreach (var col in rep.PreprocessedPermStructure.CustomColumns)
				{
					if (!string.Equals(col, "inf_docCreatorId", StringComparison.InvariantCultureIgnoreCase))
					{
						if (!string.IsNullOrEmpty(fieldNames))
						{
							fieldNames += ", ";
						}

						fieldNames += col;
					}
				}
			}

			using (var cmd = dbcon.CreateCommand(null))
			{
				// Descriptor and document-template repositories are read from their description
				// table and all others from the main table, the same choice GetShareId makes.
				var fullTableName = rep.repositoryObjectType == RepositoryObjectType.DescriptorRepository
										|| rep.repositoryObjectType == RepositoryObjectType.DocumentTemplateRepository
										? rep.fullDescTableName
										: rep.fullTableName;
				string sql = "SELECT " + fieldNames + " FROM " + fullTableName + " WHERE ";
				// The primary key clause may add its parameters to cmd, which is why it is built
				// on the command before CommandText is set.
				sql += rep.GetPrimaryKeySQLClause(cmd, pkValues, string.Empty);
				cmd.CommandText = sql;
				using (var dataReader = cmd.ExecuteReader())
				{
					// When several rows match, custom values are appended for every row and
					// docCreatorId keeps the value from the last row.
					while (dataReader.Read())
					{
						//Read in custom columns
						if (rep.SecurityMode == RepositorySecurityMode.CustomRepositoryPermission)
						{
							foreach (var fieldName in rep.PreprocessedPermStructure.CustomColumns)
							{
								//Find, what data type is returned for the custom permission (only for check)
								var ri = rep.repositoryFieldList.FirstOrDefault(f => f.ColumnName == fieldName);
								// Each custom column must also appear in the repository's field
								// list; otherwise an ApplicationException is thrown before its
								// value is read.
								if (ri == null)
									throw new ApplicationException(String.Format("CustomPermError1", fieldName, rep.repositoryName));
								result.Add(new NameValue(fieldName, ConvertValue<object>(dataReader, fieldName)));
							}
						}

						//document owner - it is use within permission settings "owner"
						if (rep.docCreatorIdColumnExists)
						{
							if (rep.repositoryObjectType == RepositoryObjectType.DescriptorRepository
														|| rep.repositoryObjectType == RepositoryObjectType.DocumentTemplateRepository)
							{
								// Ordinal 0 is inf_docCreatorId, because the column list puts it
								// first whenever docCreatorIdColumnExists is true. Other
								// repository types leave docCreatorId at 0.
								docCreatorId = ConvertValue<int>(dataReader, 0);
							}
						}
					}
					return result;
				}
			}
		}

		/// <summary>
		/// Reads id of share, that determines permissions for repository object.
		/// </summary>
		/// <param name="dbCon">Connection to use.</param>
		/// <param name="repository">Repository, from which action is to be performed.</param>
		/// <param name="pkValues">Repository data pks.</param>
		/// <param name="isShareValid">True, if share is not traveling.</param>
		/// <returns>Id of the share.</returns>
		public int GetShareId(NorneniaDBConnection dbCon, Repository repository, List<NameValueEx> pkValues, out bool isShareValid)
		{
			isShareValid = false;

			var tableName = repository.repositoryObjectType == RepositoryObjectType.DescriptorRepository
				|| repository.repositoryObjectType == RepositoryObjectType.DocumentTemplateRepository
					? repository.fullDescTableName
					: repository.fullTableName;

			using (var cmd = dbCon.CreateCommand(null))
			{
				// Selects the share of the row that is currently active: created before tomorrow's
				// midnight, ending after today's midnight or with no end date, with row status 1.
				// The AddParameterIn calls sit in the argument list to register parameters on cmd;
				// only placeholders {0}, {1} and {5} appear in the text.
				cmd.CommandText = string.Format(@"select top 1 prot.infSharedId, sh.shareDisableDate 
					from {0} as prot (nolock)
					join [{1}].InfShared as sh (nolock)
						on sh.shareId = prot.infSharedId
					WHERE sh.shareCreateTimestampLx <= @tomorrow and (sh.shareTheEndDate > @today or sh.shareTheEndDate is null) and prot.InfStatus = @infstat
					and {5}"
					, tableName
					, _dataaccess.DefaultSchema
					, cmd.AddParameterIn("@tomorrow", DbType.DateTime, DateTime.Now.Date.AddDays(1))
					, cmd.AddParameterIn("@today", DbType.DateTime, DateTime.Now.Date)
					, cmd.AddParameterIn("@infstat", DbType.Int32, 1) //valid records
					, repository.GetPrimaryKeySQLClause(cmd, pkValues, "prot")
					);

				using (var dataReader = cmd.ExecuteReader())
				{
					if (dataReader.Read())
					{
						// A null share id reads as 0. Share 0 is always reported valid, while a
						// non-zero share is valid only when its shareDisableDate is not null.
						var result = ConvertValue<int>(dataReader, 0, 0);
						if (result != 0)
						{
							isShareValid = !dataReader.IsDBNull(1);
						}
						else
						{
							isShareValid = true;
						}
						return result;
					}
					else
					{
						// No matching row leads to an ArgumentException whose message lists the
						// repository name and id and each primary key name and value.
						var sb = new System.Text.StringBuilder();
						sb.AppendFormat("NoRowsOrMoreRows", repository.repositoryName, repository.repositoryID);

						foreach (var kv in pkValues)
						{
							sb.AppendFormat(
								"NoRowsOrMoreRowsPars"
								, kv.Name
								, kv.Value
								);
						}

						throw new ArgumentException(string.Format("RepoActionFailed", sb));
					}
				}
			}
		}

		#region CustomAction methods

		/// <summary>
		/// Converts the page enum to its integer value and passes it to the data-access overload.
		/// </summary>
		[Obsolete("Use PageletIds instead")]
		public CustomActionList GetCustomActions(CustomActionPage page, int tenantId, int userId)
		{
			return _dataaccess.GetCustomActions(Convert.ToInt32(page), tenantId, userId);
		}

		public CustomActionList GetCustomActions(List<string> pagelets, int tenantId, int userId)
		{
			return _dataaccess.GetCustomActions(pagelets, tenantId, userId);
		}

		/// <summary>
		/// Passes an empty pagelet list with tenant and user set to 0.
		/// </summary>
		public CustomActionList GetCustomActions()
		{
			return _dataaccess.GetCustomActions(new List<string>(), 0, 0);
		}

		public CustomActionList GetPredefinedCustomActions()
		{
			return _dataaccess.GetCustomActions(-1, null, 0, 0, string.Empty, true);
		}

		public CustomActionList GetCustomActions(int tenantId)
		{
			return _dataaccess.GetCustomActions(-1, tenantId, 0);
		}


		public CustomAction GetCustomActionByID(int id)
		{
			return _dataaccess.GetCustomActionById(id);
		}

		/// <summary>
		/// Opens a separate connection from ConfigurationFileManager and passes it, together with a
		/// new transaction, to the data-access insert, which returns the new id. The finally block
		/// disposes the transaction whether the insert returns or throws.
		/// </summary>
		public int InsertCustomAction(CustomAction customAction)
		{
			using (var cnnTransaction = ConfigurationFileManager.NorneniaDbConnection)
			{
				IDbTransaction trans = cnnTransaction.BeginTransaction();
				try
				{
					return _dataaccess.InsertCustomAction(customAction, cnnTransaction, trans, false);            
				}
				finally
				{
					trans?.Dispose();
				}
			}
		}

		#endregion
	}
}
