using System;
using System.Data;
using System.Linq;
using System.Text;
using DB = Nornenia.DB;
using Nornenia.DB; using static Nornenia.DB.DBAccess;
using HierarchyCommon;
using HierarchyModule;
using Nornenia.Archive;
using Nornenia.Archive.Common;
using Encoder = System.Text.Encoder;
using DA = workplace.AccessControlModule.DataAccess;
using Nornenia.API;
using workplace.AccessControlCommon;
using wpcommon;

namespace workplace.AccessControlModule
{
	public partial class DataAccess
	{
		public DA.NORNENIA_ACLREF norneniaAclref;

		#region User and Groups

		private DA.NORNENIA_USERREFERENCE nornenia_userreference;
		private DA.NORNENIA_USERREFERENCE_VIEW nornenia_userreference_view;

		#endregion

		#region Module and Object Module Rights

		private DA.NORNENIA_OBJECTTYPEREF nornenia_objecttyperef;
		private DA.NORNENIA_MODULEREF nornenia_moduleref;
		private DA.NORNENIA_OBJECT_MODULE_RIGHTS nornenia_object_module_rights;
		#endregion

		#region Groups

		private DA.NORNENIA_GROUPREF_VIEW nornenia_groupref_view;
		private DA.NORNENIA_GROUPREF nornenia_groupref;

		#endregion

		#region Rights

		private DA.NORNENIA_RIGHTREF nornenia_rightref;
		internal DA.FORMAT_RULE norneniaFormatRule;
		internal DA.FORMAT_RULED norneniaFormatRuled;

		#endregion

		#region Repository

		private DA.NORNENIA_REPOSITORY nornenia_repository;
		private DA.NORNENIA_REPOSITORY_FIELDS nornenia_repositoryfield;

		#endregion

		#region Temporary Session Table

		private DA.NORNENIA_TMPSESSIONTABLE _norneniaTmpSessionTable;

		#endregion

		#region Rule and permission related table

		public DA.NORNENIA_RULE_PERMISSIONS norneniaRulePermissions;
		public DA.NORNENIA_RULE_PERMISSIONS_VALUES norneniaRulePermissionsValues;

		#endregion

		private bool isInitialized = false;
		private string schema;
		private DB.DatabaseType dbType;
		private string dbconnectionstring = "";

		#region constructor
		public DataAccess()
		{

		}
		#endregion

		public void initialized(string schema, DB.DatabaseType dbType, string dbconnectionstring)
		{
			if (!isInitialized)
			{
				// Runs only once per instance; later calls with other values keep the first
				// schema, type and connection string.
				this.schema = schema;
				this.dbType = dbType;
				this.dbconnectionstring = dbconnectionstring;

				// The connection is used only while the table wrappers are built and is disposed
				// at the end of this block, so the wrappers must not depend on it staying open.
				using (NorneniaDBConnection con = ConfigurationFileManager.NorneniaDbConnection)
				{
					norneniaAclref = new DA.NORNENIA_ACLREF(ConfigurationFileManager.NorneniaDbSchemaDot + "NORNENIA_ACLREF", con);

					norneniaFormatRule = new DA.FORMAT_RULE(ConfigurationFileManager.NorneniaDbSchemaDot + "FORMAT_RULE", con);

					norneniaFormatRuled = new DA.FORMAT_RULED(ConfigurationFileManager.NorneniaDbSchemaDot + "FORMAT_RULED", con);

					nornenia_userreference_view = new DA.NORNENIA_USERREFERENCE_VIEW(ConfigurationFileManager.NorneniaDbSchemaDot + "NORNENIA_USERREFERENCE_VIEW", con);

					nornenia_userreference = new DA.NORNENIA_USERREFERENCE(ConfigurationFileManager.NorneniaDbSchemaDot + "NORNENIA_USERREFERENCE", con);

					nornenia_objecttyperef = new DA.NORNENIA_OBJECTTYPEREF(ConfigurationFileManager.NorneniaDbSchemaDot + "NORNENIA_OBJECTTYPEREF", con);

					nornenia_moduleref = new DA.NORNENIA_MODULEREF(ConfigurationFileManager.NorneniaDbSchemaDot + "NORNENIA_MODULEREF", con);

					nornenia_object_module_rights = new DA.NORNENIA_OBJECT_MODULE_RIGHTS(ConfigurationFileManager.NorneniaDbSchemaDot + "NORNENIA_OBJECT_MODULE_RIGHTS", con);

					nornenia_groupref_view = new DA.NORNENIA_GROUPREF_VIEW(ConfigurationFileManager.NorneniaDbSchemaDot + "NORNENIA_GROUPREF_VIEW", con);

					nornenia_groupref = new DA.NORNENIA_GROUPREF(ConfigurationFileManager.NorneniaDbSchemaDot + "NORNENIA_GROUPREF", con);

					nornenia_rightref = new DA.NORNENIA_RIGHTREF(ConfigurationFileManager.NorneniaDbSchemaDot + "NORNENIA_RIGHTREF", con);

					nornenia_repository = new DA.NORNENIA_REPOSITORY(ConfigurationFileManager.NorneniaDbSchemaDot + "NORNENIA_REPOSITORY", con);

					// Bound to NORNENIA_REPOSITORY_FIELD, singular, although the wrapper type name ends
					// in FIELDS.
					nornenia_repositoryfield = new DA.NORNENIA_REPOSITORY_FIELDS(ConfigurationFileManager.NorneniaDbSchemaDot + "NORNENIA_REPOSITORY_FIELD", con);

					_norneniaTmpSessionTable = new DA.NORNENIA_TMPSESSIONTABLE(ConfigurationFileManager.NorneniaDbSchemaDot + "NORNENIA_TMPSESSIONTABLE", con);

					norneniaRulePermissions = new DA.NORNENIA_RULE_PERMISSIONS(ConfigurationFileManager.NorneniaDbSchemaDot + "NORNENIA_RULE_PERMISSIONS", con);

					// The wrapper type is NORNENIA_RULE_PERMISSIONS_VALUES but it is bound to the table
					// NORNENIA_RULE_PERMISSIONS_NEW; the table name string decides what is queried.
					norneniaRulePermissionsValues = new DA.NORNENIA_RULE_PERMISSIONS_VALUES(ConfigurationFileManager.NorneniaDbSchemaDot + "NORNENIA_RULE_PERMISSIONS_NEW", con);

				}
				isInitialized = true;
			}
		}

		public NorneniaDBCommand CmdSelectUserGroups(NorneniaDBConnection _connection)
		{
			string norneniaUserReferenceViewName = nornenia_userreference_view.TableName;
			string norneniaGroupReferenceViewName = nornenia_groupref_view.TableName;

			NorneniaDBCommand cmd = _connection.CreateCommand(null);
			cmd.CommandType = CommandType.Text;

			cmd.CommandText = " SELECT GROUPID FROM " + norneniaGroupReferenceViewName + " WHERE USERID = ";
			// The inner select is compared with "=", so it must yield at most one user row per
			// tenant and user name; a second match makes the database reject the statement, and no
			// match returns no groups.
			cmd.CommandText += " (SELECT USERREFID FROM " + norneniaUserReferenceViewName + " WHERE exttenantid = @tenantid AND username = @username) ";

			return cmd;
		}

		public NorneniaDBCommand CmdFindSystemAcl(NorneniaDBConnection _connection)
		{
			NorneniaDBCommand cmd = _connection.CreateCommand(null);
			// AddParameterIn returns the placeholder text used in the SQL, so the parameters are
			// added while the string is built. Their values come from the norneniaAclref columns and
			// are expected to be set by the caller before execution.
			cmd.CommandText = string.Format(@"SELECT ID FROM {0} WHERE ACL_NAME = {1} AND TENANT_ID = {2}", norneniaAclref.TableName, cmd.AddParameterIn("aclname", norneniaAclref.ACL_NAME), cmd.AddParameterIn("tenantid", norneniaAclref.TENANT_ID));
			return cmd;
		}


		public NorneniaDBCommand CmdDeleteObjectModuleRights(NorneniaDBConnection connection, IDbTransaction tran)
		{
			NorneniaDBCommand cmd = connection.CreateCommand(tran);
			cmd.CommandType = CommandType.Text;

			// Deletes every module right of one object. The OBJECTID parameter starts at 0 and
			// must be set before running, or rows with object ID 0 are removed.
			cmd.CommandText = string.Format(@"DELETE FROM {0} WHERE OBJECTID = {1}",
							this.nornenia_object_module_rights.TableName,
							cmd.AddParameterIn(NORNENIA_OBJECTID.ColumnName, DbType.Int32, 0));
			return cmd;
		}

		/// <summary>
		/// Picks an embedded script by database and script type, e.g. MSSQL with
		/// ReplaceChildFolderSecurity gives
		/// "workplace.AccessControlModule.Script.UpdateAcl_MSSQL_ReplaceChildFolderSecurity.txt".
		/// The name must match the embedded resource exactly.
		/// </summary>
		private string GetScriptTextFromResource(bool isMSSQL, ScriptType scriptType)
		{
			string resourceName = "workplace.AccessControlModule.Script.UpdateAcl_" + (isMSSQL ? "MSSQL" : "ORACLE") + "_" + scriptType.ToString() + ".txt";

			string scriptText = string.Empty;
			try
			{
				System.Reflection.Assembly assembly = System.Reflection.Assembly.GetExecutingAssembly();
				using (System.IO.Stream stream = assembly.GetManifestResourceStream(resourceName))
				{
					using (System.IO.StreamReader reader = new System.IO.StreamReader(stream))
					{
						scriptText = reader.ReadToEnd();
					}
				}
			}
			catch (Exception wex)
			{
				Logger.Log.Error(string.Format("[{0}]: [{1}] -> [LoadResource failed. Isorcale? [{2}], Script [{3}]]", "CmdUpdateAclRecursively", "MSSQL", isMSSQL, resourceName), wex);
			}

			// An empty script is treated like a missing one, so callers get either usable text or
			// an ApplicationException.
			if (string.IsNullOrEmpty(scriptText))
			{
				Logger.Log.Error("Error while loading resource [" + resourceName + "]");
				throw new ApplicationException("Error while loading resource [" + resourceName + "]");
			}

			return scriptText;
		}


		/// <summary>
		/// Fills the folder script's placeholders by plain text replacement, so table and column
		/// names are put into the SQL as given and must come from configuration rather than user
		/// input.
		/// </summary>
		public NorneniaDBCommand CmdUpdateChildFolderAclRecursively(ItemURI uri, int tenantId, string fullTableName, string fkColumnName, NorneniaDBConnection connection, IDbTransaction tran)
		{
			int batchSize = 10000;
			NorneniaDBCommand cmd = connection.CreateCommand(tran);
			cmd.CommandType = CommandType.Text;

			string scriptText = GetScriptTextFromResource(connection.IsMSSQL, ScriptType.ReplaceChildFolderSecurity);

			scriptText =
				scriptText
				.Replace("{NORNENIA_ACLSCHEMA}", ConfigurationFileManager.NorneniaDbSchema)
				.Replace("{fullTableName}", fullTableName)
				.Replace("{fkColumnName}", fkColumnName)
				.Replace("{urlToBeReplaced}", uri.ShortRootUrl?.Replace("'", "''"))
				;

			// The scripts already carry their own parameter prefixes, so the command must not add
			// one.
			cmd.AutoParamPrefix = false;
			cmd.CommandText = scriptText;

			// paid and objid start at 0 and are meant to be set per object before each run;
			// ChangeType is fixed to Inherit.
			string paId = cmd.AddParameterIn("paid", DbType.Int32, 0);
			string objId = cmd.AddParameterIn("objid", DbType.Int32, 0);
			string inheritanceFlag = cmd.AddParameterIn("ChangeType", DbType.Int32, AclAssignmentType.Inherit);
			string tenantid = cmd.AddParameterIn("tenantid", DbType.Int32, tenantId);
			return cmd;
		}

		/// <summary>
		/// Same approach as the folder variant, but also fills in the description and document
		/// tables and a batch size that the script uses to split the update.
		/// </summary>
		public NorneniaDBCommand CmdUpdateDocumentAclRecursively(HierarchyLevel level, ItemURI uri, int batchSize, NorneniaDBConnection connection, IDbTransaction tran)
		{
			HierarchyLevel docLevel = level.DocumentLevel;
			INorneniaArchive a = NorneniaArchiveConnect.GetNorneniaArchiveAnonymous();
			string Identifier = (new EID(a.Location, docLevel.Repository.archiveID, (short)docLevel.Repository.archiveUnitID)).Prefix();

			NorneniaDBCommand cmd = connection.CreateCommand(tran);
			cmd.CommandType = CommandType.Text;
			// Keeps any longer timeout already set but raises it to at least one hour, because
			// document trees can be large.
			cmd.CommandTimeout = Math.Max(cmd.CommandTimeout, 3600);

			string scriptText = GetScriptTextFromResource(connection.IsMSSQL, ScriptType.ReplaceChildDocSecurity);

			scriptText =
				scriptText
				.Replace("{NORNENIA_ACLSCHEMA}", ConfigurationFileManager.NorneniaDbSchema)
				.Replace("{fullTableName}", level.FullTableName)
				.Replace("{fullDescTableFolder}", level.DocumentLevel.Repository.fullDescTableName)
				.Replace("{fullDescTableDocument}", level.DocumentLevel.Repository.fullTableName)
				.Replace("{batchSize}", batchSize.ToString())
				.Replace("{fkColumnName}", level.Repository.FirstPrimaryKey.ColumnName)
				.Replace("{urlToBeReplaced}", uri.ShortRootUrl?.Replace("'", "''"))
				;

			cmd.AutoParamPrefix = false;
			cmd.CommandText = scriptText;

			string paId = cmd.AddParameterIn("paid", DbType.Int32, 0);
			string objId = cmd.AddParameterIn("objid", DbType.Int32, 0);
			string inheritanceFlag = cmd.AddParameterIn("ChangeType", DbType.Int32, AclAssignmentType.Inherit);
			string assignmentForChildren = cmd.AddParameterIn("assignmentForChildren", DbType.Int32, 2);
			string tenantid = cmd.AddParameterIn("tenantid", DbType.Int32, level.Repository.tenantId);

			// Output flag that the script can set once it has run through.
			string execCount = cmd.AddParameterOut("execCount", DbType.Boolean);
			return cmd;

		}


		/// <summary>
		/// The first primary key of the URI must convert to Int32, or Convert.ToInt32 throws before
		/// any SQL is built.
		/// </summary>
		public NorneniaDBCommand ReevaluateFolderCmd(ItemURI uri, NorneniaDBConnection connection, IDbTransaction transaction)
		{
			HierarchyLevel folderLevel = HierarchyModule.HierarchyModule.GetServices().GetHierarchyLevel(uri.HierarchyID, uri.LevelID);
			HierarchyLevel docLevel = folderLevel.DocumentLevel;

			int docID = Convert.ToInt32(uri.FirstPrimaryKeyAsString);

			NorneniaDBCommand cmd = connection.CreateCommand(transaction);

			string fkColumnName = cmd.AddParameterIn(folderLevel.Repository.FirstPrimaryKey.ColumnName, folderLevel.Repository.FirstPrimaryKey.DbType, docID);
			string execCount = cmd.AddParameterOut("execCount", DbType.Boolean);

			if (connection.IsMSSQL)
			{
				// On SQL Server the UPDATE sets @@ROWCOUNT for the first loop test. If it touches
				// no rows, the loop ends at once and NORNENIA_ACLDESC is left as it is. Otherwise one
				// pass removes rows whose Y_TEC_ID is no longer under the folder and adds the
				// missing ones; the next check sees the INSERT's row count, so the loop runs until
				// nothing new is inserted.
				cmd.CommandText = "UPDATE " + folderLevel.Repository.fullTableName + " SET " + folderLevel.Repository.FirstPrimaryKey.ColumnName + " = " + fkColumnName + " WHERE " + folderLevel.Repository.FirstPrimaryKey.ColumnName + " = " + fkColumnName +
						@"
WHILE(1 = 1)
BEGIN
	IF(@@ROWCOUNT = 0) BREAK;
    -- remove deleted childs
	DELETE FROM NORNENIA_ACLDESC WHERE Y_TEC_ID NOT IN (SELECT Y_TEC_ID FROM " +
			folderLevel.Repository.fullTableName + " WHERE " + folderLevel.Repository.FirstPrimaryKey.ColumnName + " = " + fkColumnName + @")

	-- insert missing child
	INSERT INTO NORNENIA_ACLDESC (Y_TEC_ID) SELECT Y_TEC_ID FROM " + folderLevel.Repository.fullTableName +
			@" WHERE " + folderLevel.Repository.FirstPrimaryKey.ColumnName + " = " + fkColumnName + @" AND NOT Y_TEC_ID IN (SELECT Y_TEC_ID FROM NORNENIA_ACLDESC)
END
SET @execCount = 1";
			}
			else
			{   // ORACLE
				// Oracle has no @@ROWCOUNT loop here: the three statements each run once and
				// execCount is never set.
				cmd.CommandText = "UPDATE " + folderLevel.Repository.fullTableName + " SET " + folderLevel.Repository.FirstPrimaryKey.ColumnName + " = " + fkColumnName + " WHERE " + folderLevel.Repository.FirstPrimaryKey.ColumnName + " = " + fkColumnName +
						@";

-- remove deleted childs
DELETE FROM NORNENIA_ACLDESC WHERE Y_TEC_ID NOT IN (SELECT Y_TEC_ID FROM " +
		folderLevel.Repository.fullTableName + " WHERE " + folderLevel.Repository.FirstPrimaryKey.ColumnName + " = " + fkColumnName + @")
;

-- insert missing child
INSERT INTO NORNENIA_ACLDESC (Y_TEC_ID) SELECT Y_TEC_ID FROM " + folderLevel.Repository.fullTableName +
		@" WHERE " + folderLevel.Repository.FirstPrimaryKey.ColumnName + " = " + fkColumnName + @" AND NOT Y_TEC_ID IN (SELECT Y_TEC_ID FROM NORNENIA_ACLDESC);";
			}

			return cmd;
		}

		/// <summary>
		/// Returns plain SQL text, not a command, so every value is formatted into the string. Only
		/// the URL has its single quotes doubled; the other inserted values are used as they are.
		/// </summary>
		public string ReevaluateDocumentsSQL(HierarchyLevel level, ItemURI uri, NorneniaDBConnection connection)
		{
			HierarchyLevel levelDocs = level.DocumentLevel;
			INorneniaArchive a = NorneniaArchiveConnect.GetNorneniaArchiveAnonymous();
			string documentIdentifier = new EID(a.Location, levelDocs.Repository.archiveID, (short)levelDocs.Repository.archiveUnitID).Prefix();

			if (connection.IsMSSQL)
			{
				return string.Format(
@"UPDATE {0} SET TENANTID = {11}, Identifier = CONCAT('{9}/', Y_TEC_ID) WHERE PAID IN (SELECT PAID FROM {1} WHERE PAID = {0}.PAID) AND Y_TEC_ID IN (SELECT Y_TEC_ID FROM {1} WHERE {2} = PAID);

INSERT INTO {3}
SELECT docRepo.*, '{8}' SHORTROOTURL,'inherit' CHANGETYPE, 0 CHANGESEQ,   '{10}' NORNENIA_ACLSCHEMA, '{10}' REPOSCHEMA, {11} TENANTID
 FROM (SELECT * FROM {4} WHERE NOT PAID IN (SELECT PAID
  FROM {6}
))
docRepo INNER JOIN {4} dfProp ON docRepo.Y_TEC_ID = dfProp.Y_TEC_ID
	WHERE dfProp.{5} = PAID AND  dfProp.Y_TEC_ID > 0;

UPDATE {7} SET TENANTID = {11}, Identifier = CONCAT('{9}/',""objid"") WHERE PAID IN (SELECT PAID FROM {4} WHERE PAID = {7}.""paid"") and ""siid"" IN (SELECT PAID FROM {4} WHERE {5} = PAID);

insert into {7}
  (""siid"",
	""objid"",
	""siobj_classname"",
	""rights"",
	""ZF_RULE"",
	""condition"",
	""loendauswehlenid"",
	""issystem"",
	""TENANTID"",
	""paid"",
	""changeseq"",
  ""asstype"",
	""Identifier"",
	""UPDATE_TIMESTAMP"")
select
""siid"",
  (select objid from NORNENIA_OBJECTID where Identifier = '{9}/' || Y_TEC_ID),
  e.""siobj_classname"",
  ""rights"",
  ""ZF_RULE"",
  ""condition"",
  ""loendauswehlenid"",
  ""issystem"",
  {11} TENANTID,
  (select ""PAID"" from (select * from {4} WHERE NOT PAID IN (SELECT PAID from {7})) where Y_TEC_ID =
  (select f.Y_TEC_ID from {7} doc inner join {4} f on doc.Y_TEC_ID = f.Y_TEC_ID where 1 = 1 and doc.PAID = e.PaId and ""PAID"" <> e.PaId)),
  ""changeseq"",
  ""asstype"",
  (e.siid || '|' || (select objid from NORNENIA_OBJECTID where Identifier = '{9}/' || Y_TEC_ID)),
  e.UPDATE_TIMESTAMP
from {7} e inner join {4} f on f.{5} = e.PaId
  where
  --exclude folders, it means we want only docs
  objid not in (select objid from NORNENIA_DB_OBJECTTYPEREF where OBJECTTYPE in (3, 4, 5))
  and not objid in (select objid from {4})
  and paid = {7}.paid and paid not in (select PaId from {0})
  and objid not in
  (select objid from NORNENIA_DB_OBJECTTYPEREF r1 where not exists
  (select 1 from NORNENIA_DB_OBJECTTYPEREF r2 where not exists
  (select 1 from NORNENIA_OBJECTID where Identifier = '{9}/' || Y_TEC_ID and objid = r1.objid))
and OBJECTTYPE in(3, 4, 5))",
  levelDocs.Repository.fullDescTableName, levelDocs.Repository.fullTableName, level.Repository.FirstPrimaryKey.ColumnName, levelDocs.Repository.fullDescTableName, levelDocs.Repository.fullTableName, level.Repository.FirstPrimaryKey.ColumnName, levelDocs.Repository.fullDescTableName, levelDocs.Repository.fullDescTableName, uri.SimpleUrl?.Replace("'", "''"), documentIdentifier, wpcommon.ConfigurationFileManager.NorneniaDbSchema, level.Repository.tenantId);

			}

			// The Oracle text uses the same steps as the SQL Server branch, but it qualifies
			// nornenia_objectid and nornenia_db_objecttyperef with the configured schema. Its placeholders
			// are numbered differently, so the argument list must be kept in the same order as the
			// placeholders.
			return string.Format(
@"UPDATE {2} SET TENANTID = {17}, Identifier = CONCAT('{15}/', Y_TEC_ID) WHERE PAID IN (SELECT PAID FROM {3} WHERE PAID = {2}.PAID) AND Y_TEC_ID IN (SELECT Y_TEC_ID FROM {3} WHERE {4} = PAID);

INSERT INTO {6}
SELECT docRepo.*, '{14}' SHORTROOTURL,'inherit' CHANGETYPE, 0 CHANGESEQ,   '{0}' NORNENIA_ACLSCHEMA, '{1}' REPOSCHEMA, {17} TENANTID
FROM
(
SELECT * FROM {7} WHERE NOT PAID IN (SELECT PAID
  FROM {6}
))
docRepo INNER JOIN {7} dfProp ON docRepo.Y_TEC_ID = dfProp.Y_TEC_ID
	WHERE dfProp.{8} = PAID AND  dfProp.Y_TEC_ID > 0;

UPDATE {9} SET TENANTID = {17}, Identifier = CONCAT('{15}/',""objid"") WHERE PAID IN (SELECT PAID FROM {7} WHERE PAID = {9}.""paid"") and ""siid"" IN (SELECT PAID FROM {7} WHERE {8} = PAID);

insert into {9}
  (""siid"",
	""objid"",
	""siobj_classname"",
	""rights"",
	""ZF_RULE"",
	""condition"",
	""loendauswehlenid"",
	""issystem"",
	""TENANTID"",
	""paid"",
	""changeseq"",
  ""asstype"",
	""Identifier"",
	""UPDATE_TIMESTAMP"")
select
""siid"",
  (select objid from {5}.nornenia_objectid where Identifier = '{15}/' || Y_TEC_ID),
  e.""siobj_classname"",
  ""rights"",
  ""ZF_RULE"",
  ""condition"",
  ""loendauswehlenid"",
  ""issystem"",
  {17} TENANTID,
  (select ""PAID"" from (select * from {7} WHERE NOT PAID IN (SELECT PAID from {9})) where Y_TEC_ID =
  (select f.Y_TEC_ID from {9} doc inner join {7} f on doc.Y_TEC_ID = f.Y_TEC_ID where 1 = 1 and doc.PAID = e.PaId and ""PAID"" <> e.PaId)),
  ""changeseq"",
  ""asstype"",
  (e.siid || '|' || (select objid from {10}.nornenia_objectid where Identifier = '{15}/' || Y_TEC_ID)),
  e.UPDATE_TIMESTAMP
from {12} e inner join {7} f on f.{8} = e.PaId
  where
  --exclude folders, it means we want only docs
  objid not in (select objid from {11}.nornenia_db_objecttyperef where OBJECTTYPE in (3, 4, 5))
  and not objid in (select objid from {7})
  and paid = {12}.paid and paid not in (select PaId from {6})
  and objid not in
  (select objid from {13}.nornenia_db_objecttyperef r1 where not exists
  (select 1 from {13}.nornenia_db_objecttyperef r2 where not exists
  (select 1 from {16}.nornenia_objectid where Identifier = '{15}/' || Y_TEC_ID and objid = r1.objid))
and OBJECTTYPE in(3, 4, 5))",
  wpcommon.ConfigurationFileManager.NorneniaDbSchema, wpcommon.ConfigurationFileManager.NorneniaDbSchema, levelDocs.Repository.fullDescTableName, levelDocs.Repository.fullTableName, level.Repository.FirstPrimaryKey.ColumnName, wpcommon.ConfigurationFileManager.NorneniaDbSchema, levelDocs.Repository.fullDescTableName, levelDocs.Repository.fullTableName, level.Repository.FirstPrimaryKey.ColumnName, levelDocs.Repository.fullDescTableName, wpcommon.ConfigurationFileManager.NorneniaDbSchema, wpcommon.ConfigurationFileManager.NorneniaDbSchema, levelDocs.Repository.fullDescTableName, wpcommon.ConfigurationFileManager.NorneniaDbSchema, uri.SimpleUrl?.Replace("'", "''"), documentIdentifier, wpcommon.ConfigurationFileManager.NorneniaDbSchema, level.Repository.tenantId);
		}

		/// <summary>
		/// Updates the ACL reference of documents in the given table. The tenant parameter starts
		/// at 2 and cbdoc at an empty string, so callers set these values before running.
		/// </summary>
		public NorneniaDBCommand CmdUpdateDocumentAcl(string fullTableName, AclAssignmentType aclAssignmentType, NorneniaDBConnection connection, IDbTransaction tran)
		{
			NorneniaDBCommand cmd = connection.CreateCommand(tran);
			cmd.CommandType = CommandType.Text;
			cmd.CommandText = string.Format(
@"UPDATE {0} SET PAID = {1}, CHANGETYPE = {2}, HOCHSCHREIBEN = {3}, TENANTID = {4} WHERE PAID = PAID",
				fullTableName,
				cmd.AddParameterIn("paid", DbType.Int32, 0),
				cmd.AddParameterIn("ChangeType", DbType.Int32, (int)aclAssignmentType),
				cmd.AddParameterIn("cbdoc", DbType.String, ""),
							 cmd.AddParameterIn("tenant_id", DbType.Int32, (Int32)2)
				);
			return cmd;
		}

		/// <summary>
		/// Like the document update, but it writes no TENANTID and also matches rows whose PAID is
		/// 0.
		/// </summary>
		public NorneniaDBCommand CmdUpdateItemAcl(string fullTableName, AclAssignmentType aclAssignmentType, NorneniaDBConnection connection, IDbTransaction tran)
		{
			NorneniaDBCommand cmd = connection.CreateCommand(tran);
			cmd.CommandType = CommandType.Text;
			cmd.CommandText = string.Format(
@"UPDATE {0} SET PAID = {1}, CHANGETYPE = {2}, HOCHSCHREIBEN = {3} WHERE (PAID = PAID or PAID = 0)",
				fullTableName,
				cmd.AddParameterIn("paid", DbType.Int32, 0),
				cmd.AddParameterIn("ChangeType", DbType.Int32, aclAssignmentType),
				cmd.AddParameterIn("cbdoc", DbType.String, "")
											 );
			return cmd;
		}

		public NorneniaDBCommandBuilder.Insert CmdInsertObjectModuleRights(NorneniaDBConnection con, IDbTransaction tran)
		{
			var connectionLogger = con as DBConnectionLogger;
			// When the connection is a logging connection, the insert is built through it so the
			// insert gets logged; otherwise a plain insert is used.
			NorneniaDBCommandBuilder.Insert cmd = connectionLogger?.CreateInsertLogger(tran, nornenia_object_module_rights.TableName) ?? con.CreateInsert(tran, nornenia_object_module_rights.TableName);
			cmd.AddValue(NORNENIA_OBJECTID.ColumnName, DbType.Int32, 0);
			cmd.AddValue(PAMMODULEID.ColumnName, DbType.Int32, 0);
			cmd.AddValue(NORNENIA_GROUPID.ColumnName, DbType.Int32, 0);
			cmd.AddValue(NORNENIA_ASSIGNMENTTYPE.ColumnName, DbType.Int32, 0);
			cmd.AddValue(NORNENIA_RIGHTID.ColumnName, DbType.Int32, 0);

			// The new row's key is filled in by the database, so it is not among the values added
			// above.
			cmd.SetAutoKeyParameter(NORNENIA_OBJECTMODULERIGHTID.ColumnName, DbType.Int32, 0);
			return cmd;
		}
	}
}
