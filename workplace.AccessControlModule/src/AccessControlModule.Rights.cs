using System;
using System.Collections.Generic;
using System.Data;
using wpcommon;
using workplace.AccessControlCommon;
using workplace.plugin;
using System.Collections;
using HierarchyCommon;
using Nornenia.DB; using static Nornenia.DB.DBAccess;

namespace workplace.AccessControlModule
{
	/// <summary>
	/// Summary description for AccessControlModule.
	/// </summary>
	public partial class AccessControlModule : IModuleModel
	{
		public void CreateAclLike(int aclIDFrom, int aclIDTo)
		{
			using (NorneniaDBConnection Conn = _dataaccess.Connection)
			{
				using (NorneniaDBCommand command = _dataaccess.CmdCreateAclLike(Conn))
				{
					command.SetParamValue("@TO_ACL_ID_SET", aclIDFrom);
					command.SetParamValue("@TO_ACL_ID_SET_1", aclIDTo);

					int retCode = command.ExecuteNonQuery();
				}
			}
		}
		
		/// <summary>
		/// Finds the ACL ID for a rule from the repository's table identity and up to ten
		/// classification values. The command's result comes back in its ACL_ID output parameter,
		/// not as a result set.
		/// </summary>
		public int GetAclForRuleInternal(Repository repository, List<string> classificationValues)
		{
			int classVals = 0;
			int ret = 0;
			using (NorneniaDBConnection Conn = _dataaccess.Connection)
			{
				using (NorneniaDBCommand command = _dataaccess.CmdGetAclForRule(Conn))
				{
					command.SetParamValue("@TableID", repository.tableID);
					command.SetParamValue("@OWNER", repository.owner);
					command.SetParamValue("@TABLE_NAME", repository.tableName);
					command.SetParamValue("@CLASSIFICATION_H_INSTANCE_ID", repository.classificationHierarchyID);
					// Values are bound in list order to numbered slots starting at 1. For example,
					// three values fill @CLASS_VALUE_1_SET to @CLASS_VALUE_3_SET, and classVals
					// ends at 3.
					foreach (string classificationVal in classificationValues)
					{
						classVals++;
						command.SetParamValue("@CLASS_VALUE_" + classVals.ToString() + "_SET", classificationVal);
					}
					// The count tells the command how many slots hold real values.
					command.SetParamValue("@CLASSVALUES_SET", classVals);
					// The remaining slots up to 10 are explicitly set to DBNull. With three
					// values, slots 4 to 10 are nulled, so values bound by an earlier call cannot
					// carry over.
					for (int i = classVals + 1; i <= 10; i++)
					{
						command.SetParamValue("@CLASS_VALUE_" + i.ToString() + "_SET", DBNull.Value);
					}
					int retCode = command.ExecuteNonQuery();
					// The ACL_ID output parameter is only readable after ExecuteNonQuery has run.
					ret = Convert.ToInt32(command.GetParameterValueEx("ACL_ID"));
				}
			}
			return ret;
		}

		/// <summary>
		/// Loads the ACL attached to a rule. It returns null when the query yields no rows.
		/// </summary>
		public ACL GetRuleACL(int ruleID)
		{
			ACL ret = null;

			using (NorneniaDBConnection Conn = _dataaccess.Connection)
			{
				using (NorneniaDBCommand command = _dataaccess.CmdGetRuleAcl(Conn))
				{
					command.SetParamValue("@RULE_ID_SET", ruleID);
					using (IDataReader reader = command.ExecuteReader())
					{
						// Each row replaces ret with a new ACL, so if several rows come back, only
						// the last one is returned.
						while( reader.Read() )
						{
							ret = new ACL(); 
							// NULL columns become 0 or an empty string rather than throwing.
							// Numeric values go through ToString before Convert.ToInt32.
							ret.aclId = reader.IsDBNull(reader.GetOrdinal("ACL_ID")) ? 0 : Convert.ToInt32( reader["ACL_ID"].ToString() );
							ret.aclName = reader.IsDBNull(reader.GetOrdinal("ACL_NAME")) ? "" : reader["ACL_NAME"].ToString();
							ret.aclDescription = reader.IsDBNull(reader.GetOrdinal("DESCRIPT")) ? "" : reader["DESCRIPT"].ToString(); 
							ret.objTypeOrModuleId = reader.IsDBNull(reader.GetOrdinal("OBJECT_TYPE_OR_MODULE_ID")) ? 0 : Convert.ToInt32( reader["OBJECT_TYPE_OR_MODULE_ID"].ToString()); 
							ret.objTypeOrModuleDescription = reader.IsDBNull(reader.GetOrdinal("OBJECT_TYPE_OR_MODULE_DESC")) ? "" : reader["OBJECT_TYPE_OR_MODULE_DESC"].ToString();
							string aclType = reader.IsDBNull(reader.GetOrdinal("ACL_TYPE")) ? "" : reader["ACL_TYPE"].ToString();
							// The raw ACL_TYPE text is mapped to the AclType enum by
							// ACL.GetAclTypeFromString. A NULL column is passed in as an empty
							// string.
							ret.aclType = ACL.GetAclTypeFromString( aclType );
						}
					}
				}
			}
			return ret;
		}

		/// <summary>
		/// Links one ACL to many repository fields inside a single transaction, so either every
		/// link is committed or none is.
		/// </summary>
		public void AssignAcl2RepositoryFields( int aclId, ArrayList repositoryFieldIDs )
		{
			using (NorneniaDBConnection Conn = _dataaccess.Connection)
			{
				using (IDbTransaction dbtr = Conn.BeginTransaction())
				{
					using (NorneniaDBCommand command = _dataaccess.CmdAcl2RepField(Conn))
					{
						command.SetParamValue("@ACL_ID_SET", aclId);
						// The transaction must be attached to the command before it executes;
						// otherwise the inserts would run outside dbtr.
						command.Transaction = dbtr;
						// The ACL ID stays bound while only the field ID is rebound on each pass.
						// Each ArrayList element is cast to int, and an element of any other type
						// throws InvalidCastException. An empty list commits an empty transaction.
						foreach( int repositoryFieldId in repositoryFieldIDs )
						{
							command.SetParamValue("@RSVD_INT_NEXT_ID", repositoryFieldId);
							int retCode = command.ExecuteNonQuery();
						}
						// If any insert throws, Commit is skipped and the using block disposes
						// dbtr without committing.
						dbtr.Commit();
					}
				}
			}
		}

		/// <summary>
		/// Lists the object types for an ACL type. Both commands are prepared, but only the one
		/// matching aclType is executed.
		/// </summary>
		public ObjectTypeList GetObjectTypes( AclType aclType)
		{
			ObjectTypeList ret = new ObjectTypeList();

			using (NorneniaDBConnection Conn = _dataaccess.Connection)
			{
				using (NorneniaDBCommand command1 = _dataaccess.CmdGetObjectTypes1(Conn))
				{
					using (NorneniaDBCommand command2 = _dataaccess.CmdGetObjectTypes2(Conn))
					{
						IDataReader reader = null;
						if (aclType == AclType.DOCUMENT_ACL)
							reader = command1.ExecuteReader();
						else if (aclType == AclType.FOLDER_ACL)
							reader = command2.ExecuteReader();

						// For any AclType other than DOCUMENT_ACL or FOLDER_ACL, reader stays null
						// and an empty list is returned.
						if (reader != null)
						{
							// The reader is wrapped in using only here, after the null check,
							// because it is created conditionally above.
							using (reader)
							{
								while (reader.Read())
								{
									ObjectType objectType = new ObjectType();
									objectType.objectTypeId = reader.IsDBNull(reader.GetOrdinal("OBJECT_TYPE_ID")) ? 0 : Convert.ToInt32(reader["OBJECT_TYPE_ID"]);
									objectType.objectTypeDescription = reader.IsDBNull(reader.GetOrdinal("OBJECT_TYPE_DESC")) ? "" : reader["OBJECT_TYPE_DESC"].ToString();
									ret.Add(objectType);
								}
							}
						}
					}
				}
			}
			return ret;
		}
		
		/// <summary>
		/// Returns the rights of one object type within an ACL, either for a group or for a user,
		/// as an "ObjectRight" table.
		/// </summary>
		public DataTable GetObjectTypeRights( bool isGroup, int userGroupId, int aclId, int objectTypeId )
		{

			using (NorneniaDBConnection Conn = _dataaccess.Connection)
			{
				DataSet ds = new DataSet();
				// The table schema is built before Fill, so the adapter adds rows into these typed
				// columns by name. Columns the query does not return, such as edit flags, stay
				// DBNull for the caller to fill in.
				DataTable dt = new DataTable("ObjectRight");
				DataColumn dcRight = dt.Columns.Add("Right", System.Type.GetType("System.String"));					
				DataColumn dcDsc = dt.Columns.Add("Description", System.Type.GetType("System.String"));					
				DataColumn dcIsSet = dt.Columns.Add("IsSet", System.Type.GetType("System.Boolean"));					
				DataColumn dcAccessMask = dt.Columns.Add("AccessMask", System.Type.GetType("System.String"));					
				DataColumn dcSet = dt.Columns.Add("Set", System.Type.GetType("System.Boolean"));					
				DataColumn dcChanged = dt.Columns.Add("Changed", System.Type.GetType("System.Boolean"));					
				dt.Columns.Add("Deny", System.Type.GetType("System.Boolean"));					
				dt.Columns.Add("Not Deny", System.Type.GetType("System.Boolean"));					
				// Fill targets the table by the name "ObjectRight", so the table must be in the
				// DataSet under that name first.
				ds.Tables.Add(dt);

				NorneniaDBDataAdapter dataAdapter1 = new NorneniaDBDataAdapter( _dataaccess.CmdObjectAclRights1( Conn ) );
				NorneniaDBDataAdapter dataAdapter2 = new NorneniaDBDataAdapter( _dataaccess.CmdObjectAclRights2( Conn ) );
						
				// get old rights
				if( isGroup )
				{
					// In the group branch, the group ID is passed through @RSVD_INT_NEXT_ID. In
					// the user branch, the same argument goes to @USER_ID_SET on the second
					// command.
					dataAdapter1.SelectCommand.SetParamValue("@OBJECT_TYPE_OR_MODULE_ID", objectTypeId );
					dataAdapter1.SelectCommand.SetParamValue("@ACL_ID_SET", aclId );
					dataAdapter1.SelectCommand.SetParamValue("@RSVD_INT_NEXT_ID", userGroupId );
					int rowsNbr = dataAdapter1.Fill(ds, "ObjectRight");
				}
				else
				{
					dataAdapter2.SelectCommand.SetParamValue("@OBJECT_TYPE_OR_MODULE_ID", objectTypeId );
					dataAdapter2.SelectCommand.SetParamValue("@ACL_ID_SET", aclId );
					dataAdapter2.SelectCommand.SetParamValue("@USER_ID_SET", userGroupId );
					int rowsNbr = dataAdapter2.Fill(ds, "ObjectRight");
				}

				// ds.Tables[0] is dt. It is disconnected, so it stays usable after the connection
				// is disposed.
				return ds.Tables[0]; 
			}
		}

		/// <summary>
		/// Returns every right defined for an object type, with no ACL or user filter. It uses the
		/// same eight-column schema as the overload above.
		/// </summary>
		public DataTable GetObjectTypeRights( int objectTypeId )
		{

			using (NorneniaDBConnection Conn = _dataaccess.Connection)
			{
				DataSet ds = new DataSet();
				DataTable dt = new DataTable("ObjectRight");
				DataColumn dcRight = dt.Columns.Add("Right", System.Type.GetType("System.String"));					
				dt.Columns.Add("Description", System.Type.GetType("System.String"));					
				DataColumn dcIsSet = dt.Columns.Add("IsSet", System.Type.GetType("System.Boolean"));					
				DataColumn dcAccessMask = dt.Columns.Add("AccessMask", System.Type.GetType("System.String"));					
				DataColumn dcSet = dt.Columns.Add("Set", System.Type.GetType("System.Boolean"));					
				DataColumn dcChanged = dt.Columns.Add("Changed", System.Type.GetType("System.Boolean"));					
				dt.Columns.Add("Deny", System.Type.GetType("System.Boolean"));					
				dt.Columns.Add("Not Deny", System.Type.GetType("System.Boolean"));					
				ds.Tables.Add(dt);

				NorneniaDBDataAdapter dataAdapter = new NorneniaDBDataAdapter( _dataaccess.CmdObjectAclRights3( Conn ) );
						
				// get old rights
				dataAdapter.SelectCommand.SetParamValue("@OBJECT_TYPE_OR_MODULE_ID", objectTypeId );
				dataAdapter.Fill(ds, "ObjectRight");

				return ds.Tables[0]; 
			}
		}

		/// <summary>
		/// The module-level counterpart of GetObjectTypeRights. It selects by ACL and by group or
		/// user, with no object type.
		/// </summary>
		public DataTable GetModuleRights( bool isGroup, int userGroupId, int aclId )
		{
			using (NorneniaDBConnection Conn = _dataaccess.Connection)
			{
				DataSet ds = new DataSet();
				DataTable dt = new DataTable("ObjectRight");
				DataColumn dcRight = dt.Columns.Add("Right", System.Type.GetType("System.String"));					
				DataColumn dcDsc = dt.Columns.Add("Description", System.Type.GetType("System.String"));					
				DataColumn dcIsSet = dt.Columns.Add("IsSet", System.Type.GetType("System.Boolean"));					
				DataColumn dcAccessMask = dt.Columns.Add("AccessMask", System.Type.GetType("System.String"));					
				DataColumn dcSet = dt.Columns.Add("Set", System.Type.GetType("System.Boolean"));					
				dt.Columns.Add("Changed", System.Type.GetType("System.Boolean"));					
				dt.Columns.Add("Deny", System.Type.GetType("System.Boolean"));					
				DataColumn dcNotDeny = dt.Columns.Add("Not Deny", System.Type.GetType("System.Boolean"));					
				ds.Tables.Add(dt);

				NorneniaDBDataAdapter dataAdapter1 = new NorneniaDBDataAdapter( _dataaccess.CmdModuleAclRights1( Conn ) );
				NorneniaDBDataAdapter dataAdapter2 = new NorneniaDBDataAdapter( _dataaccess.CmdModuleAclRights2( Conn ) );
						
				// get old rights
				if( isGroup )
				{
					dataAdapter1.SelectCommand.SetParamValue("@ACL_ID_SET", aclId );
					dataAdapter1.SelectCommand.SetParamValue("@RSVD_INT_NEXT_ID", userGroupId );
					int rowsNbr = dataAdapter1.Fill(ds, "ObjectRight");
				}
				else
				{
					dataAdapter2.SelectCommand.SetParamValue("@ACL_ID_SET", aclId );
					dataAdapter2.SelectCommand.SetParamValue("@USER_ID_SET", userGroupId );
					int rowsNbr = dataAdapter2.Fill(ds, "ObjectRight");
				}

				return ds.Tables[0]; 
			}
		}
		
		/// <summary>
		/// Returns every module right with no filter. It uses the same "ObjectRight" schema, so
		/// callers can treat all four rights tables alike.
		/// </summary>
		public DataTable GetModuleRights()
		{
			using (NorneniaDBConnection Conn = _dataaccess.Connection)
			{
				DataSet ds = new DataSet();
				DataTable dt = new DataTable("ObjectRight");
				DataColumn dcRight = dt.Columns.Add("Right", System.Type.GetType("System.String"));					
				DataColumn dcDsc = dt.Columns.Add("Description", System.Type.GetType("System.String"));					
				dt.Columns.Add("IsSet", System.Type.GetType("System.Boolean"));					
				dt.Columns.Add("AccessMask", System.Type.GetType("System.String"));					
				dt.Columns.Add("Set", System.Type.GetType("System.Boolean"));					
				dt.Columns.Add("Changed", System.Type.GetType("System.Boolean"));					
				dt.Columns.Add("Deny", System.Type.GetType("System.Boolean"));					
				dt.Columns.Add("Not Deny", System.Type.GetType("System.Boolean"));					
				ds.Tables.Add(dt);

				NorneniaDBDataAdapter dataAdapter = new NorneniaDBDataAdapter( _dataaccess.CmdModuleAclRights3( Conn ) );
						
				dataAdapter.Fill(ds, "ObjectRight");

				return ds.Tables[0]; 
			}
		}

		/// <summary>
		/// Looks up an ACL by name for a tenant, with the tenant defaulting to 1. It returns null
		/// when no row matches.
		/// </summary>
		public workplace.AccessControlCommon.ACL GetAclInfoByName(string aclName, NorneniaDBConnection dbConn = null, IDbTransaction dbTran = null, int tenantId = 1)
		{
			workplace.AccessControlCommon.ACL ret = null;
			// The caller's connection and transaction (null by default) are handed to
			// CreateOrShareConnection. The command is then created on ctx.Transaction, so it runs
			// inside whatever transaction the context carries.
			using (DBContext ctx = ConfigurationFileManager.CreateOrShareConnection(dbConn, dbTran, false))
			{
				using (NorneniaDBCommand dbc = ctx.Connection.CreateCommand(ctx.Transaction))
				{
					// {0} is replaced with the schema prefix. {1} and {2} are replaced with the
					// parameter placeholders returned by AddParameterIn, so the name and tenant
					// are bound as parameters rather than spliced into the SQL.
					dbc.FormatCommandText(
@"select 
	ACL_ID,
	ACL_NAME,
	ACL.DESCRIPT,
	ACL.OBJECT_TYPE_OR_MODULE_ID,
	OBJECT_TYPE_OR_MODULE_DESC,
	ACL_TYPE
from {0}ACCESS_CONTROL_LIST ACL 
inner join {0}OBJECT_TYPE_OR_MODULE OLIST on ACL.OBJECT_TYPE_OR_MODULE_ID = OLIST.OBJECT_TYPE_OR_MODULE_ID 
where ACL.ACL_NAME = {1} and ACL.TENANT_ID = {2}",
						ConfigurationFileManager.NorneniaDbSchemaDot,
						dbc.AddParameterIn("ACL_NAME", System.Data.DbType.String, aclName, 100),
						dbc.AddParameterIn("@tenantid", System.Data.DbType.Int32, tenantId)
						);
					using (var reader = dbc.ExecuteReader())
					{
						// Columns are read by position. col starts at -1 so that each ++col yields
						// 0 to 5 in the order of the select list, and reordering that list would
						// shift every field.
						int col = -1;
						// Only the first matching row is read.
						if (reader.Read())
						{
							ret = new ACL();
							ret.aclId = reader.ConvertValue<int>(++col);
							ret.aclName = reader.GetValue<string>(++col);
							ret.aclDescription = reader.GetValue<string>(++col);
							ret.objTypeOrModuleId = reader.ConvertValue<int>(++col);
							ret.objTypeOrModuleDescription = reader.GetValue<string>(++col);
							string aclType = reader.GetValue<string>(++col);
							ret.aclType = ACL.GetAclTypeFromString(aclType);
						}
					}
				}
			}
			return ret;
		}

		/// <summary>
		/// Deletes an ACL in its own transaction and returns true once it commits. Any database
		/// error surfaces as an exception instead of a false result.
		/// </summary>
		public bool DeleteAcl( int aclID, int userID)
		{
			using (NorneniaDBConnection Conn = _dataaccess.Connection)
			{
				using (IDbTransaction dbtr = Conn.BeginTransaction())
				{
					using (NorneniaDBCommand command = _dataaccess.CmdDeleteAcl( Conn ))
					{
						// The parameter is named without the leading @ used elsewhere, so
						// SetParamValue must resolve that name on the command from CmdDeleteAcl.
						command.SetParamValue("ACL_ID", aclID );
						command.Transaction = dbtr;
						int retCode = command.ExecuteNonQuery();
						dbtr.Commit();
						return true;
					}
				}
			}
		}

		/// <summary>
		/// Runs the rule-permission lookup once per list entry and returns the rule and ACL found
		/// by the last call. An empty list yields a freshly constructed RulePermissionsValue.
		/// </summary>
		public RulePermissionsValue GetRulePermissionsValue( RulePermissionsValuesList rulePermissionsValuesList )
		{
			RulePermissionsValue ret = new RulePermissionsValue();
			int ruleId = 0;
			using (NorneniaDBConnection Conn = _dataaccess.Connection)
			{
				using (NorneniaDBCommand command = _dataaccess.CmdGetRulePermissionValue( Conn ))
				{
					foreach( RulePermissionsValue rpv in rulePermissionsValuesList ) 
					{
						command.SetParamValue("@TableID", rpv.tableID );
						command.SetParamValue("@COLUMN_NAME", rpv.columnName );
						// An empty value string is sent as DBNull rather than as an empty string.
						if( rpv.value != "" )
							command.SetParamValue("@CLASS_VALUE_SET", rpv.value );
						else
							command.SetParamValue("@CLASS_VALUE_SET", DBNull.Value);

						// Each call receives the rule ID found by the most recent successful call,
						// starting from 0. For example, if entry 1 yields rule 5, entry 2 is
						// checked with RULE_INSPECTED_SET = 5.
						command.SetParamValue("@RULE_INSPECTED_SET", ruleId );				
						int retCode = command.ExecuteNonQuery();
						// @RULEID is an output parameter. DBNull means this entry matched no rule.
						if( !(command.GetParameterValueEx("@RULEID") is DBNull) )
						{
							ruleId = Convert.ToInt32(command.GetParameterValueEx("@RULEID"));
							ret.ruleID = ruleId;
							// The ACL ID output is read only when a rule was found. A DBNull ACL
							// is stored as 0.
							object v = command.GetParameterValueEx("ACL_ID");
							if( v != DBNull.Value )
								ret.aclID = Convert.ToInt32( v );
							else
								ret.aclID = 0;
						}
						else
						{
							// A miss resets the result to 0/0 but leaves ruleId unchanged, so
							// later entries are still passed the last rule that was found.
							ret.ruleID = 0;
							ret.aclID = 0;
						}
					}
				}
			}
			return ret;
		}
	}
}
