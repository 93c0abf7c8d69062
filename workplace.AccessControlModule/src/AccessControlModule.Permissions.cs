/*
 * Looks up and stores access-control data in the database. GetAclIdForPermissionLine finds the ACL
 * id for an object. It builds a query against the repository's permission table from either
 * primary keys or preprocessed property values. IsPreprocessedSecurityChangeAllowed turns that
 * lookup into a yes/no decision. The other methods read one ACL row, map object types and default
 * ACLs to ids, and save rule values with a session row in one transaction.
 * GetSecurityRepAndLevelForUri chooses the hierarchy level and repository whose security governs a
 * URI. Each database method opens its own connection and disposes it through using blocks.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace workplace.AccessControlModule
{
	using DBCommand = Nornenia.DB.DBAccess.NorneniaDBCommand;
	using DBConnection = Nornenia.DB.DBAccess.NorneniaDBConnection;
	using ILog = log4net.ILog;
	using wpCommon = wpcommon.ConfigurationFileManager;

	public partial class AccessControlModule : IModuleModel
	{
		/// <summary>
		/// Returns the ACL id governing an object and reports two flags through the out parameters.
		/// In preprocessed mode the filter comes from preprocessedProperties plus a user id, and
		/// rightGranted says whether a row carried requestedRight. Other modes filter by
		/// primaryKeys, read one scalar and throw when no row matches. permissionLineFound is only
		/// ever set in preprocessed mode.
		/// </summary>
		internal int GetAclIdForPermissionLine(Nornenia.API.NorneniaUser user, DBConnection connection, Nornenia.Security.ObjectACL requestedRight, HierarchyCommon.Repository repository, List<Nornenia.API.NameValue> preprocessedProperties, List<Nornenia.API.NameValueEx> primaryKeys, out bool rightGranted, out bool permissionLineFound)
		{
			// Both flags start false so the early SecurityModeNone return and every later path
			// begin from a known state.
			rightGranted = false;
			permissionLineFound = false;
			// With no security the repository's default ACL is returned without touching the
			// database, and both flags stay false.
			if (repository.SecurityMode == HierarchyCommon.RepositorySecurityMode.SecurityModeNone)
			{
				return repository.defaultACLID;
			}
			System.Text.StringBuilder sqlBuilder = new System.Text.StringBuilder();
			string selectColumns;
			string sql;
			string whereClause;
			bool userIdGiven;
			int userId;
			string userIdParam;
			Nornenia.API.NorneniaUserId norneniaUserId;
			Nornenia.API.NameValue property;
			string paramName;
			HierarchyCommon.RepositoryField field;
			System.Data.DbType fieldDbType;
			int aclId;
			int rightId;
			object existing;
			int result;
			// command is the real lookup. countCommand receives the same property parameters but
			// never the user filter. It later tells whether any permission line exists for the
			// object at all, whoever it belongs to.
			using (DBCommand command = connection.CreateCommand(null))
			{
				using (DBCommand countCommand = connection.CreateCommand(null))
				{
					if (repository.SecurityMode == HierarchyCommon.RepositorySecurityMode.SecurityModeXAcl
						|| repository.SecurityMode == HierarchyCommon.RepositorySecurityMode.SecurityModePreprocessed)
					{
						// The user context is set on this connection before any query runs, and
						// only for the XAcl and Preprocessed modes.
						SetCurrentUserContext(user, connection, null);
					}
					selectColumns = A.c8db280583fd7d850a757dd1fd6227327.c228c8763204645ab222869cbc4cd9275(1223);
					// sql is a format template: its placeholder receives the select columns, once
					// for the count query and once for the main query. Owner and permission table
					// name are inserted directly.
					sql = A.c8db280583fd7d850a757dd1fd6227327.c228c8763204645ab222869cbc4cd9275(1236) + repository.owner + A.c8db280583fd7d850a757dd1fd6227327.c228c8763204645ab222869cbc4cd9275(1271) + repository.permissionTableName + A.c8db280583fd7d850a757dd1fd6227327.c228c8763204645ab222869cbc4cd9275(1274);
					whereClause = "";
					userIdGiven = false;
					if (repository.SecurityMode == HierarchyCommon.RepositorySecurityMode.SecurityModePreprocessed)
					{
						// Preprocessed mode selects further columns; the reader below takes column
						// 0 as the ACL id and column 1 as the right id.
						selectColumns += A.c8db280583fd7d850a757dd1fd6227327.c228c8763204645ab222869cbc4cd9275(1289);
						norneniaUserId = user.Id;
						// The caller's own id is the default user; a matching property further
						// down can replace it.
						userId = norneniaUserId.Value;
						using (var enumerator = preprocessedProperties.GetEnumerator())
						{
							while (enumerator.MoveNext())
							{
								property = enumerator.Current;
								// The property whose name matches the user-id name (compared
								// ignoring case) is not a filter column. It overrides userId and
								// sets userIdGiven, which later stops the count fallback.
								if (string.Equals(property.Name, A.c8db280583fd7d850a757dd1fd6227327.c228c8763204645ab222869cbc4cd9275(1310), StringComparison.InvariantCultureIgnoreCase))
								{
									userId = Convert.ToInt32(property.Value);
									userIdGiven = true;
								}
								else
								{
									// The separator goes only between conditions. For properties A
									// and B the clause becomes A, operator, first parameter,
									// separator, B, operator, second parameter.
									if (!string.IsNullOrEmpty(whereClause))
									{
										whereClause += A.c8db280583fd7d850a757dd1fd6227327.c228c8763204645ab222869cbc4cd9275(1325);
									}
									paramName = "";
									// Every other property name must be a field of the repository,
									// since its DbType and length drive the parameter.
									field = repository.repositoryFieldList[property.Name];
									fieldDbType = field.DbType;
									// Only the four string types pass field.DataLength as the
									// parameter size; every other type lets the command infer it.
									switch (fieldDbType)
									{
										case System.Data.DbType.AnsiString:
										case System.Data.DbType.String:
										case System.Data.DbType.AnsiStringFixedLength:
										case System.Data.DbType.StringFixedLength:
										{
											paramName = command.AddParameterIn(property.Name, field.DbType, property.Value, field.DataLength);
											string countParamName = countCommand.AddParameterIn(property.Name, field.DbType, property.Value, field.DataLength);
											break;
										}
										default:
										{
											paramName = command.AddParameterIn(property.Name, field.DbType, property.Value);
											string countParamName = countCommand.AddParameterIn(property.Name, field.DbType, property.Value);
											break;
										}
									}
									// Each condition is the column name, an operator fragment and
									// the parameter name returned by the main command.
									whereClause = whereClause + property.Name + A.c8db280583fd7d850a757dd1fd6227327.c228c8763204645ab222869cbc4cd9275(1336) + paramName;
								}
							}
						}
						// The user id parameter exists only on the main command, so the count
						// query cannot filter by user.
						userIdParam = command.AddParameterIn(A.c8db280583fd7d850a757dd1fd6227327.c228c8763204645ab222869cbc4cd9275(1310), System.Data.DbType.Int32, userId);
						// The count text is fixed here, before the user condition is appended to
						// whereClause. It therefore matches on the property columns alone, and
						// moving this line below the user condition would break that.
						countCommand.CommandText = string.Format(sql, A.c8db280583fd7d850a757dd1fd6227327.c228c8763204645ab222869cbc4cd9275(1343)) + whereClause;
						if (!string.IsNullOrEmpty(whereClause))
						{
							whereClause += A.c8db280583fd7d850a757dd1fd6227327.c228c8763204645ab222869cbc4cd9275(1325);
						}
						whereClause += string.Format(A.c8db280583fd7d850a757dd1fd6227327.c228c8763204645ab222869cbc4cd9275(1360), userIdParam);
						// With UseGroupIdInPreprocessedSearch set, a further condition is added.
						// It is formatted from a new world-group id parameter, the schema prefix
						// and the same user parameter.
						if (repository.SecurityMode == HierarchyCommon.RepositorySecurityMode.SecurityModePreprocessed && repository.ExtendedProperty.UseGroupIdInPreprocessedSearch)
						{
							whereClause += string.Format(A.c8db280583fd7d850a757dd1fd6227327.c228c8763204645ab222869cbc4cd9275(1393), command.AddParameterIn(A.c8db280583fd7d850a757dd1fd6227327.c228c8763204645ab222869cbc4cd9275(1609), System.Data.DbType.Int32, HierarchyModule.HierarchyModule.NorneniaWorldGroupId), wpCommon.NorneniaDbSchemaDot, userIdParam);
						}
						// A closing fragment ends the main query's clause only.
						whereClause += A.c8db280583fd7d850a757dd1fd6227327.c228c8763204645ab222869cbc4cd9275(1644);
					}
					else
					{
						// Non-preprocessed modes filter purely by the object's primary key values.
						whereClause = repository.GetPrimaryKeySQLClause(command, primaryKeys, string.Empty);
					}
					sql = string.Format(sql, selectColumns);
					sql += whereClause;
					command.CommandText = sql;
					// Preprocessed result: aclId comes from the last row read before the loop ends
					// or breaks. With a null requestedRight the first row decides. Example: rows
					// (7,3),(7,5) with requested right 5 give aclId 7, no match on 3, then a match
					// on 5, so rightGranted is true and 7 is returned.
					if (repository.SecurityMode == HierarchyCommon.RepositorySecurityMode.SecurityModePreprocessed)
					{
						aclId = 0;
						using (var reader = command.ExecuteReader())
						{
							while (reader.Read())
							{
								permissionLineFound = true;
								aclId = Nornenia.DB.DBAccess.ConvertValue<int>(reader, 0);
								rightId = Nornenia.DB.DBAccess.ConvertValue<int>(reader, 1);
								if (requestedRight == null)
								{
									break;
								}
								if (rightId == requestedRight.RightId)
								{
									rightGranted = true;
									break;
								}
							}
						}
						// If the user has no rows, the count query marks a line as found when it
						// returns any non-null value. The result stays 0 and rightGranted stays
						// false. The count is skipped when the caller supplied an explicit user
						// id.
						if (!permissionLineFound && !userIdGiven)
						{
							existing = countCommand.ExecuteScalar();
							if (existing != null
								&& existing != DBNull.Value)
							{
								permissionLineFound = true;
							}
						}
						result = aclId;
					}
					else
					{
						// Outside preprocessed mode the first column of the first row is the ACL
						// id; a null or DBNull scalar means no permission line and raises an
						// exception naming the table.
						object scalar = command.ExecuteScalar();
						if (scalar != null
							&& scalar != DBNull.Value)
						{
							result = Convert.ToInt32(scalar);
						}
						else
						{
							string message = string.Format(A.c8db280583fd7d850a757dd1fd6227327.c228c8763204645ab222869cbc4cd9275(1647), repository.permissionTableName, primaryKeys);
							throw new ApplicationException(message);
						}
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Fetches the system object types on every call and returns the id of the first one whose
		/// description equals the enum member's name, compared exactly with case. When none matches
		/// it throws instead of returning a default.
		/// </summary>
		public int GetObjectTypeId(workplace.AccessControlCommon.AclObjectType objecttype)
		{
			workplace.AccessControlCommon.ObjectTypeList objectTypes = GetObjectTypes(workplace.AccessControlCommon.AclType.AclTypeSystem);
			using (var enumerator = objectTypes.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					workplace.AccessControlCommon.ObjectType objectType = enumerator.Current;
					if (objectType.objectTypeDescription == objecttype.ToString())
					{
						return objectType.objectTypeId;
					}
				}
			}
			throw new ApplicationException(A.c8db280583fd7d850a757dd1fd6227327.c228c8763204645ab222869cbc4cd9275(1789) + objecttype.ToString() + A.c8db280583fd7d850a757dd1fd6227327.c228c8763204645ab222869cbc4cd9275(1846));
		}

		/// <summary>
		/// Runs Utilities.CreateUserSettings with null and 0 and logs how many seconds it took. Any
		/// exception is logged and swallowed, so callers never see a failure.
		/// </summary>
		public void SynchronizeAcls()
		{
			wpcommon.Logger.Log.Debug(A.c8db280583fd7d850a757dd1fd6227327.c228c8763204645ab222869cbc4cd9275(1869));
			DateTime startTime = DateTime.Now;
			try
			{
				Utilities.CreateUserSettings(null, 0);
				TimeSpan duration = DateTime.Now - startTime;
				wpcommon.Logger.Log.Debug(A.c8db280583fd7d850a757dd1fd6227327.c228c8763204645ab222869cbc4cd9275(1964) + duration.TotalSeconds.ToString() + A.c8db280583fd7d850a757dd1fd6227327.c228c8763204645ab222869cbc4cd9275(2051));
			}
			catch (Exception ex)
			{
				logger.Error(A.c8db280583fd7d850a757dd1fd6227327.c228c8763204645ab222869cbc4cd9275(2070), ex);
			}

		}

		/// <summary>
		/// Reads one ACL by id and returns null when no row comes back; with several rows the last
		/// one wins. Null columns fall back to defaults: empty strings, 0 for ids, true for
		/// isPrivate, 1 for creator and modifier, and DateTime.MinValue for timestamps.
		/// </summary>
		public workplace.AccessControlCommon.ACL GetAcl(int aclID)
		{
			workplace.AccessControlCommon.ACL acl = null;
			using (DBConnection connection = _dataaccess.Connection)
			{
				using (DBCommand command = _dataaccess.CmdGetAcl(connection))
				{
					command.SetParamValue(A.c8db280583fd7d850a757dd1fd6227327.c228c8763204645ab222869cbc4cd9275(992), aclID);
					using (System.Data.IDataReader reader = command.ExecuteReader())
					{
						while (reader.Read())
						{
							acl = new workplace.AccessControlCommon.ACL();
							acl.aclId = Nornenia.DB.DBAccess.ConvertValue<int>(reader, A.c8db280583fd7d850a757dd1fd6227327.c228c8763204645ab222869cbc4cd9275(2121), 0);
							acl.aclName = Nornenia.DB.DBAccess.ConvertValue<string>(reader, A.c8db280583fd7d850a757dd1fd6227327.c228c8763204645ab222869cbc4cd9275(2132), "");
							acl.aclDescription = Nornenia.DB.DBAccess.ConvertValue<string>(reader, A.c8db280583fd7d850a757dd1fd6227327.c228c8763204645ab222869cbc4cd9275(2147), "");
							string aclTypeName = Nornenia.DB.DBAccess.ConvertValue<string>(reader, A.c8db280583fd7d850a757dd1fd6227327.c228c8763204645ab222869cbc4cd9275(2158), "");
							// The type column is stored as text and turned into the enum by
							// ACL.GetAclTypeFromString.
							acl.aclType = workplace.AccessControlCommon.ACL.GetAclTypeFromString(aclTypeName);
							acl.useForSharing = Nornenia.DB.DBAccess.ConvertValue<bool>(reader, A.c8db280583fd7d850a757dd1fd6227327.c228c8763204645ab222869cbc4cd9275(965), false);
							acl.objTypeOrModuleId = Nornenia.DB.DBAccess.ConvertValue<int>(reader, A.c8db280583fd7d850a757dd1fd6227327.c228c8763204645ab222869cbc4cd9275(2167), 0);
							acl.objTypeOrModuleDescription = Nornenia.DB.DBAccess.ConvertValue<string>(reader, A.c8db280583fd7d850a757dd1fd6227327.c228c8763204645ab222869cbc4cd9275(2186), "");
							acl.isPrivate = Nornenia.DB.DBAccess.ConvertValue<bool>(reader, A.c8db280583fd7d850a757dd1fd6227327.c228c8763204645ab222869cbc4cd9275(923), true);
							acl.createdBy = Nornenia.DB.DBAccess.ConvertValue<int>(reader, A.c8db280583fd7d850a757dd1fd6227327.c228c8763204645ab222869cbc4cd9275(1046), 1);
							acl.createdAt = Nornenia.DB.DBAccess.ConvertValue<DateTime>(reader, A.c8db280583fd7d850a757dd1fd6227327.c228c8763204645ab222869cbc4cd9275(1067), DateTime.MinValue);
							DateTime createdAtUtc = DateTime.SpecifyKind(acl.createdAt, DateTimeKind.Utc);
							acl.lastModifiedBy = Nornenia.DB.DBAccess.ConvertValue<int>(reader, A.c8db280583fd7d850a757dd1fd6227327.c228c8763204645ab222869cbc4cd9275(1088), 1);
							acl.lastModifiedAt = Nornenia.DB.DBAccess.ConvertValue<DateTime>(reader, A.c8db280583fd7d850a757dd1fd6227327.c228c8763204645ab222869cbc4cd9275(1121), DateTime.MinValue);
							DateTime.SpecifyKind(acl.lastModifiedAt, DateTimeKind.Utc);
							acl.InternalID = Nornenia.DB.DBAccess.ConvertValue<string>(reader, A.c8db280583fd7d850a757dd1fd6227327.c228c8763204645ab222869cbc4cd9275(1154), "");
							acl.ComponentID = Nornenia.DB.DBAccess.ConvertValue<string>(reader, A.c8db280583fd7d850a757dd1fd6227327.c228c8763204645ab222869cbc4cd9275(1177), "");
							acl.tenantId = Nornenia.DB.DBAccess.ConvertValue<int>(reader, A.c8db280583fd7d850a757dd1fd6227327.c228c8763204645ab222869cbc4cd9275(352), 0);
						}
					}
				}
			}
			return acl;
		}

		/// <summary>
		/// Concatenates the three caller fragments into one select statement. The fragments go in
		/// verbatim, so each must already be valid SQL for the current database. MSSQL and Oracle
		/// get different leading and joining text. Results fill one named table in a new DataSet.
		/// </summary>
		public DataSet ExecuteSqlCommand(string sqlFields, string fromClause, string whereClause)
		{
			DataSet dataSet = new DataSet();
			string sql = "";
			using (DBConnection connection = _dataaccess.Connection)
			{
				if (Nornenia.DB.DatabaseTypeExtension.IsMSSQL(_dataaccess.TypeOfDB))
				{
					sql = A.c8db280583fd7d850a757dd1fd6227327.c228c8763204645ab222869cbc4cd9275(2209) + sqlFields + A.c8db280583fd7d850a757dd1fd6227327.c228c8763204645ab222869cbc4cd9275(2240) + fromClause + A.c8db280583fd7d850a757dd1fd6227327.c228c8763204645ab222869cbc4cd9275(1274) + whereClause;
				}
				else if (Nornenia.DB.DatabaseTypeExtension.IsOracle(_dataaccess.TypeOfDB))
				{
					sql = A.c8db280583fd7d850a757dd1fd6227327.c228c8763204645ab222869cbc4cd9275(2253) + sqlFields + A.c8db280583fd7d850a757dd1fd6227327.c228c8763204645ab222869cbc4cd9275(2240) + fromClause + A.c8db280583fd7d850a757dd1fd6227327.c228c8763204645ab222869cbc4cd9275(2268) + whereClause;
				}
				// The adapter's select command shares the connection, which the using block closes
				// after Fill.
				Nornenia.DB.DBAccess.NorneniaDBDataAdapter adapter = new Nornenia.DB.DBAccess.NorneniaDBDataAdapter(connection);
				adapter.SelectCommand = connection.CreateCommand(null, sql);
				adapter.Fill(dataSet, A.c8db280583fd7d850a757dd1fd6227327.c228c8763204645ab222869cbc4cd9275(2319));
			}
			return dataSet;
		}

		/// <summary>
		/// Deletes temporary session rows through the prepared command; an empty sessionId is sent
		/// as database NULL rather than as an empty string.
		/// </summary>
		public void DeleteTmpSessionTable(string sessionId)
		{
			using (DBConnection connection = _dataaccess.Connection)
			{
				using (DBCommand command = _dataaccess.CmdDeleteTmpSessionTbl(connection))
				{
					if (sessionId != "")
					{
						command.SetParamValue(A.c8db280583fd7d850a757dd1fd6227327.c228c8763204645ab222869cbc4cd9275(2334), sessionId);
					}
					else
					{
						command.SetParamValue(A.c8db280583fd7d850a757dd1fd6227327.c228c8763204645ab222869cbc4cd9275(2334), DBNull.Value);
					}
					int affectedRows = command.ExecuteNonQuery();
				}
			}
		}

		/// <summary>
		/// Same as the three-argument overload with detach false, so the session row is written
		/// with flag 1.
		/// </summary>
		public void SaveRulePermissionsValues(string sessionId, workplace.AccessControlCommon.RulePermissionsValuesList rulePermissionsValuesList)
		{
			SaveRulePermissionsValues(sessionId, rulePermissionsValuesList, false);
		}

		/// <summary>
		/// Saves every rule value and then one session row in a single transaction. Each save sends
		/// the current value set id and reads the new one back from an output parameter, chaining
		/// all rows into one set. Example: with three values the first is sent 0 and returns, say,
		/// 12, and the next two are sent 12. With an empty list the session row gets 0.
		/// </summary>
		public void SaveRulePermissionsValues(string sessionId, workplace.AccessControlCommon.RulePermissionsValuesList rulePermissionsValuesList, bool detach)
		{
			int valueSetId = 0;
			using (DBConnection connection = _dataaccess.Connection)
			{
				using (IDbTransaction transaction = connection.BeginTransaction())
				{
					using (DBCommand saveValuesCommand = _dataaccess.CmdSavePermissionValues(connection))
					{
						using (DBCommand tmpSessionCommand = _dataaccess.CmdSave2TmpSessionTbl(connection))
						{
							saveValuesCommand.Transaction = transaction;
							tmpSessionCommand.Transaction = transaction;
							using (var enumerator = rulePermissionsValuesList.GetEnumerator())
							{
								while (enumerator.MoveNext())
								{
									workplace.AccessControlCommon.RulePermissionsValue ruleValue = enumerator.Current;
									saveValuesCommand.SetParamValue(A.c8db280583fd7d850a757dd1fd6227327.c228c8763204645ab222869cbc4cd9275(2353), ruleValue.tableID);
									// An empty column name or value is stored as database NULL;
									// the empty-string comparison means only "" is mapped this
									// way.
									if (ruleValue.columnName == "")
									{
										saveValuesCommand.SetParamValue(A.c8db280583fd7d850a757dd1fd6227327.c228c8763204645ab222869cbc4cd9275(2370), DBNull.Value);
									}
									else
									{
										saveValuesCommand.SetParamValue(A.c8db280583fd7d850a757dd1fd6227327.c228c8763204645ab222869cbc4cd9275(2370), ruleValue.columnName);
									}
									if (ruleValue.value != "")
									{
										saveValuesCommand.SetParamValue(A.c8db280583fd7d850a757dd1fd6227327.c228c8763204645ab222869cbc4cd9275(2393), ruleValue.value);
									}
									else
									{
										saveValuesCommand.SetParamValue(A.c8db280583fd7d850a757dd1fd6227327.c228c8763204645ab222869cbc4cd9275(2393), DBNull.Value);
									}
									saveValuesCommand.SetParamValue(A.c8db280583fd7d850a757dd1fd6227327.c228c8763204645ab222869cbc4cd9275(2404), valueSetId);
									int affectedRows = saveValuesCommand.ExecuteNonQuery();
									// The returned set id must be read after each execute, because
									// the next row and the session row depend on it.
									valueSetId = Convert.ToInt32(saveValuesCommand.GetParameterValueEx(A.c8db280583fd7d850a757dd1fd6227327.c228c8763204645ab222869cbc4cd9275(2433)));
								}
							}
							if (sessionId != "")
							{
								tmpSessionCommand.SetParamValue(A.c8db280583fd7d850a757dd1fd6227327.c228c8763204645ab222869cbc4cd9275(2334), sessionId);
							}
							else
							{
								tmpSessionCommand.SetParamValue(A.c8db280583fd7d850a757dd1fd6227327.c228c8763204645ab222869cbc4cd9275(2334), DBNull.Value);
							}
							tmpSessionCommand.SetParamValue(A.c8db280583fd7d850a757dd1fd6227327.c228c8763204645ab222869cbc4cd9275(2448), valueSetId);
							tmpSessionCommand.SetParamValue(A.c8db280583fd7d850a757dd1fd6227327.c228c8763204645ab222869cbc4cd9275(2463), DBNull.Value);
							// detach maps to flag 0 and attached to flag 1 in the session row.
							if (detach)
							{
								tmpSessionCommand.SetParamValue(A.c8db280583fd7d850a757dd1fd6227327.c228c8763204645ab222869cbc4cd9275(2480), 0);
							}
							else
							{
								tmpSessionCommand.SetParamValue(A.c8db280583fd7d850a757dd1fd6227327.c228c8763204645ab222869cbc4cd9275(2480), 1);
							}
							tmpSessionCommand.ExecuteNonQuery();
							// Commit is reached only after every command succeeded; a throw
							// earlier leaves the transaction disposed uncommitted.
							transaction.Commit();
						}
					}
				}
			}
		}

		/// <summary>
		/// Chooses the hierarchy level and repository whose security applies to itemUri for the
		/// right acldesc, and when needed the typed primary keys. Shared items use the share's
		/// level directly. Folder rights may move to the folder level or one ancestor, and document
		/// rights move to the document level. For any other ACL type, repository stays null.
		/// </summary>
		public void GetSecurityRepAndLevelForUri(Nornenia.API.ItemURI itemUri, Nornenia.Security.ObjectACL acldesc, out HierarchyModule.HierarchyLevel level, out HierarchyCommon.Repository repository, out List<Nornenia.API.NameValueEx> pks)
		{
			level = null;
			repository = null;
			pks = null;
			// Primary keys are skipped for folder and document Create and for folder Read. They
			// are also skipped for document Read when the URI has no Eid. Those cases have no
			// existing object whose keys could be resolved.
			if (!ReferenceEquals(acldesc, Nornenia.Security.FolderAcl.Create) 
				&& !ReferenceEquals(acldesc, Nornenia.Security.DocumentAcl.Create) 
				&& (!ReferenceEquals(acldesc, Nornenia.Security.DocumentAcl.Read) || itemUri.HasEid)
				&& !ReferenceEquals(acldesc, Nornenia.Security.FolderAcl.Read))
			{
				pks = HierarchyModule.HierarchyModule.GetServices().GetTypedPrimaryKeyValuesForUri(itemUri, acldesc is Nornenia.Security.DocumentAcl, false, true);
			}
			// A share always resolves its keys and uses its own hierarchy and level ids, then
			// returns before the folder and document rules.
			if (itemUri.IsShare)
			{
				level = HierarchyModule.HierarchyModule.GetServices().GetHierarchyLevel(itemUri.ShareHierarchyId, itemUri.ShareLevelId);
				repository = level.Repository;
				pks = HierarchyModule.HierarchyModule.GetServices().GetTypedPrimaryKeyValuesForUri(itemUri, acldesc is Nornenia.Security.DocumentAcl, false, true);
				return;
			}
			level = HierarchyModule.HierarchyModule.GetServices().GetHierarchyLevel(itemUri.HierarchyID, itemUri.LevelID);
			if (acldesc is Nornenia.Security.FolderAcl)
			{
				// Creating a folder checks the folder level below the URI's level, and throws when
				// the level has none.
				if (ReferenceEquals(acldesc, Nornenia.Security.FolderAcl.Create))
				{
					if (level.HasFolderLevel)
					{
						level = level.FolderLevel;
						repository = level.Repository;
					}
					else
					{
						throw new ApplicationException(string.Format(A.c8db280583fd7d850a757dd1fd6227327.c228c8763204645ab222869cbc4cd9275(2491), itemUri.ToString()));
					}
				}
				// An inheriting repository defers to the ancestor level; only one step up is
				// taken.
				if (level.Repository.SecurityMode == HierarchyCommon.RepositorySecurityMode.SecurityModeInherit)
				{
					level = level.AncestorLevel;
				}
				repository = level.Repository;
			}
			else if (acldesc is Nornenia.Security.DocumentAcl)
			{
				if (!itemUri.IsShare && !level.HasDocumentLevel)
				{
					throw new ApplicationException(string.Format(A.c8db280583fd7d850a757dd1fd6227327.c228c8763204645ab222869cbc4cd9275(2590), itemUri.ToString()));
				}
				// Apart from Create and Read, document rights need an existing document, so a URI
				// without an Eid is rejected.
				if (!itemUri.HasEid
					&& !ReferenceEquals(acldesc, Nornenia.Security.DocumentAcl.Create) 
					&& !ReferenceEquals(acldesc, Nornenia.Security.DocumentAcl.Read))
				{
					throw new ApplicationException(string.Format(A.c8db280583fd7d850a757dd1fd6227327.c228c8763204645ab222869cbc4cd9275(2679), itemUri.ToString()));
				}
				level = level.DocumentLevel;
				repository = level.Repository;

			}

		}

		/// <summary>
		/// Asks the database whether right acldesc is allowed for an owner under aclID, reading the
		/// answer from an output parameter where 1 means allowed. An aclID of 0 is replaced by the
		/// object type's default ACL. An aclID of -4 returns false unless the right's synonym
		/// equals one configured string, and otherwise -4 is passed through.
		/// </summary>
		public bool IsAllowedForOwner(Nornenia.Security.DocumentAcl acldesc, int aclID)
		{
			using (DBConnection connection = wpCommon.NorneniaDbConnection)
			{
				using (DBCommand command = instance().Dataaccess.CmdIsAllowedForOwner(connection))
				{
					bool allowed = false;
					if (aclID == 0)
					{
						aclID = GetDefaultAclIdForObjectType(acldesc);
					}
					else if (aclID == -4)
					{
						if (!string.Equals(acldesc.RightSynonym, A.c8db280583fd7d850a757dd1fd6227327.c228c8763204645ab222869cbc4cd9275(2859)))
						{
							return allowed;
						}
					}
					command.SetParamValue(A.c8db280583fd7d850a757dd1fd6227327.c228c8763204645ab222869cbc4cd9275(992), aclID);
					command.SetParamValue(A.c8db280583fd7d850a757dd1fd6227327.c228c8763204645ab222869cbc4cd9275(2868), acldesc.RightId);
					int affectedRows = command.ExecuteNonQuery();
					int resultValue = Convert.ToInt32(command.GetParameterValue(A.c8db280583fd7d850a757dd1fd6227327.c228c8763204645ab222869cbc4cd9275(2883)));
					allowed = ((resultValue == 1) ? true : false);
					return allowed;
				}
			}
		}

		/// <summary>
		/// Decides whether the current user may change permissions on a preprocessed permission
		/// line. The repository must be in preprocessed mode, and exactly one property must be
		/// supplied per custom column, otherwise it throws. Document and doc-toc repositories check
		/// the document right and all others the folder right. If no line exists the change is
		/// allowed.
		/// </summary>
		public bool IsPreprocessedSecurityChangeAllowed(Nornenia.API.NorneniaUser currentUser, HierarchyCommon.Repository rep, List<Nornenia.API.NameValue> preprocessedProperties)
		{
			if (!rep.SecurityMode.Equals(HierarchyCommon.RepositorySecurityMode.SecurityModePreprocessed))
			{
				throw new ApplicationException(string.Format(A.c8db280583fd7d850a757dd1fd6227327.c228c8763204645ab222869cbc4cd9275(2902), rep.repositoryName));
			}
			if (rep.PreprocessedPermStructure.CustomColumns.Count != preprocessedProperties.Count)
			{
				throw new ArgumentException(string.Format(A.c8db280583fd7d850a757dd1fd6227327.c228c8763204645ab222869cbc4cd9275(3130), rep.repositoryName));
			}
			bool resNo = false;
			Nornenia.Security.ObjectACL right;
			if (rep.repositoryObjectType.Equals(HierarchyCommon.RepositoryObjectType.rotDocument) || rep.repositoryObjectType.Equals(HierarchyCommon.RepositoryObjectType.rotDocToc))
			{
				right = Nornenia.Security.DocumentAcl.ChangePermissions;
			}
			else
			{
				right = Nornenia.Security.FolderAcl.ChangePermissions;
			}
			using (DBConnection conn = wpCommon.NorneniaDbConnection)
			{
				bool found = false;
				// primaryKeys is null because preprocessed mode filters only by the supplied
				// properties.
				int aclIdForPermissionsLine = GetAclIdForPermissionLine(currentUser, conn, right, rep, preprocessedProperties, null, out resNo, out found);
				if (!found)
				{
					return true;
				}
				else if (aclIdForPermissionsLine != 0)
				{
					List<Nornenia.Security.ObjectACL> aclObjectACLs = new List<Nornenia.Security.ObjectACL>() { right };
					return SecurityManager.IsAclRightAllowed(currentUser, aclIdForPermissionsLine, aclObjectACLs, false);
				}
			}
			// When a line was found but the ACL id is 0, the answer is the rightGranted flag. If
			// only the count query found the line, that flag is false.
			return resNo;
		}

		/// <summary>
		/// Maps the inbox, outbox, scratch and archive object types each to a named ACL fetched by
		/// GetAclInfoByName and returns its id. A missing named ACL or any other object type
		/// throws.
		/// </summary>
		private int GetDefaultAclIdForObjectType(Nornenia.Security.ObjectACL objectAcl)
		{
			workplace.AccessControlCommon.ACL aCl = null;
			switch (objectAcl.Type)
			{
				case workplace.AccessControlCommon.AclObjectType.aclObjInboxItem:
				{
					aCl = GetAclInfoByName(A.c8db280583fd7d850a757dd1fd6227327.c228c8763204645ab222869cbc4cd9275(3386), null, null, 1);
					if (aCl != null)
					{
						return aCl.aclId;
					}
					else
					{
						throw new ApplicationException(A.c8db280583fd7d850a757dd1fd6227327.c228c8763204645ab222869cbc4cd9275(3425));
					}
				}
				case workplace.AccessControlCommon.AclObjectType.aclObjOutboxItem:
				{
					aCl = GetAclInfoByName(A.c8db280583fd7d850a757dd1fd6227327.c228c8763204645ab222869cbc4cd9275(3506), null, null, 1);
					if (aCl != null)
					{
						return aCl.aclId;
					}
					else
					{
						throw new ApplicationException(A.c8db280583fd7d850a757dd1fd6227327.c228c8763204645ab222869cbc4cd9275(3549));
					}
				}
				case workplace.AccessControlCommon.AclObjectType.aclObjScratchItem:
				{
					aCl = GetAclInfoByName(A.c8db280583fd7d850a757dd1fd6227327.c228c8763204645ab222869cbc4cd9275(3634), null, null, 1);
					if (aCl != null)
					{
						return aCl.aclId;
					}
					else
					{
						throw new ApplicationException(A.c8db280583fd7d850a757dd1fd6227327.c228c8763204645ab222869cbc4cd9275(3675));
					}
				}
				case workplace.AccessControlCommon.AclObjectType.aclObjArchiveItem:
				{
					aCl = GetAclInfoByName(A.c8db280583fd7d850a757dd1fd6227327.c228c8763204645ab222869cbc4cd9275(3758), null, null, 1);
					if (aCl != null)
					{
						return aCl.aclId;
					}
					else
					{
						throw new ApplicationException(A.c8db280583fd7d850a757dd1fd6227327.c228c8763204645ab222869cbc4cd9275(3805));
					}
				}
				default:
				{
					throw new ApplicationException(A.c8db280583fd7d850a757dd1fd6227327.c228c8763204645ab222869cbc4cd9275(3894));
				}
			}
		}
	}
}
