/*
 * Builds the SQL text of fulltext-request triggers for Oracle and SQL Server, and runs the
 * commands that drop or enable them. Each trigger property picks a dialect from the configured
 * database type on every read. It then joins fragments from PackedStringTable around
 * UriVariableDefinition, the schema prefix and fixed numbers, and throws ApplicationException for
 * any other type. GetInsertFTRequestSQL writes the insert into FT_DOCS_REQUESTS, and
 * GetDescUriCursorSql places that insert between a caller's statement and a fetch from RECORDSET.
 * GetTriggerName derives the three trigger names that DeleteFulltextTriggers and
 * EnableFulltextTriggers take, and ReplaceIgnoreStatus swaps a marker in trigger text for a
 * condition such as MakeColumnIgnoreStatus builds.
 */
using System;

using Nornenia.DB;
using Nornenia.DB; using static Nornenia.DB.DBAccess;

using AppCore;

namespace HierarchyModule
{
	/// <summary>
	/// The class keeps no state of its own: every member reads the database type from
	/// wpcommon.ConfigurationFileManager at call time, so a changed configuration shows up in the
	/// next result.
	/// </summary>
	public class FulltextTrigger
	{
		public const string InsertEvent = "AFTER INSERT";
		public const string UpdateEvent = "AFTER UPDATE";
		public const string DeleteEvent = "AFTER DELETE";
		
		#region Descriptor triggers

		/// <summary>
		/// Both dialects follow one shape: a header fragment, the URI declaration, a fragment, the
		/// schema prefix formatted into a fragment, then the numbers 5 and 6, each followed by a
		/// fragment. The two branches use different table entries, so editing one leaves the other
		/// unchanged.
		/// </summary>
		public static string DescUpdateTrigger 
		{
			get {
				// IsOracle() is tested first, and any type that is neither Oracle nor
				// MicrosoftSqlServer falls through to the throw.
				if (wpcommon.ConfigurationFileManager.NorneniaDbType.IsOracle()) 
				{
					// int.ToString() gives plain digits for these small non-negative numbers, so 5
					// is written as "5" with no separators.
					return PackedStringTable.ReadString(55311) + UriVariableDefinition + PackedStringTable.ReadString(55973)
						+ String.Format(PackedStringTable.ReadString(55988), wpcommon.ConfigurationFileManager.NorneniaDbSchemaDot)
						+ PackedStringTable.ReadString(56136) + 5.ToString()
						+ PackedStringTable.ReadString(57678) + 6.ToString()
						+ PackedStringTable.ReadString(57898);
				} 
				else if (wpcommon.ConfigurationFileManager.NorneniaDbType == DatabaseType.MicrosoftSqlServer) 
				{
					return PackedStringTable.ReadString(58276) + UriVariableDefinition + PackedStringTable.ReadString(58958)
						+ String.Format(PackedStringTable.ReadString(58993), wpcommon.ConfigurationFileManager.NorneniaDbSchemaDot)
						+ PackedStringTable.ReadString(59151) + 5.ToString()
						+ PackedStringTable.ReadString(61909) + 6.ToString()
						+ PackedStringTable.ReadString(62235);
				} 
				else 
				{
					// The throw happens on every read for an unsupported type, so a caller never
					// gets part of a script.
					throw new ApplicationException("Database is undefined. (Maintenance)");
				}
			}
		}

		/// <summary>
		/// Unlike DescUpdateTrigger, no schema prefix goes into this body; only the URI declaration
		/// and the numbers 5 and 6 are placed between fragments.
		/// </summary>
		public static string LinkUpdateTrigger 
		{
			get {
				if (wpcommon.ConfigurationFileManager.NorneniaDbType.IsOracle())
				{
					// Entry 65900 also sits between the number 9 and the number 6 in
					// FolderUpdateTrigger's Oracle body, so a change to that entry alters both
					// triggers.
					return PackedStringTable.ReadString(64428) + UriVariableDefinition + PackedStringTable.ReadString(65092)
						+ 5.ToString() + PackedStringTable.ReadString(65900)
						+ 6.ToString() + PackedStringTable.ReadString(66054);
				} 
				else if (wpcommon.ConfigurationFileManager.NorneniaDbType == DatabaseType.MicrosoftSqlServer) 
				{
					return PackedStringTable.ReadString(66526) + UriVariableDefinition + PackedStringTable.ReadString(67050)
						+ 5.ToString() + PackedStringTable.ReadString(69014)
						+ 6.ToString() + PackedStringTable.ReadString(69310);
				} 
				else 
				{
					throw new ApplicationException("Database is undefined. (Maintenance)");
				}
			}
		}
		#endregion

		#region Folderpermissions triggers

		/// <summary>
		/// Permission triggers have the shortest shape: a header fragment, the URI declaration and
		/// one body fragment, with no schema prefix and no numbers.
		/// </summary>
		public static string DescPermUpdateTrigger 
		{
			get {
				if (wpcommon.ConfigurationFileManager.NorneniaDbType.IsOracle()) 
				{
					// Entry 71540 also opens the Oracle bodies of DescInsertTrigger,
					// LinkInsertTrigger, DescDeleteTrigger and LinkDeleteTrigger.
					return PackedStringTable.ReadString(71540) + UriVariableDefinition + PackedStringTable.ReadString(72052);
				} 
				else if (wpcommon.ConfigurationFileManager.NorneniaDbType == DatabaseType.MicrosoftSqlServer) 
				{
					return PackedStringTable.ReadString(72620) + UriVariableDefinition + PackedStringTable.ReadString(73120);
				} 
				else 
				{
					throw new ApplicationException("Database is undefined. (Maintenance)");
				}
			}
		}

		public static string FolderPermUpdateTrigger 
		{
			get {
				if (wpcommon.ConfigurationFileManager.NorneniaDbType.IsOracle()) 
				{
					return PackedStringTable.ReadString(74516) + UriVariableDefinition + PackedStringTable.ReadString(75108);
				} 
				else if (wpcommon.ConfigurationFileManager.NorneniaDbType == DatabaseType.MicrosoftSqlServer) 
				{
					return PackedStringTable.ReadString(75514) + UriVariableDefinition + PackedStringTable.ReadString(76068);
				} 
				else 
				{
					throw new ApplicationException("Database is undefined. (Maintenance)");
				}
			}
		}

		#endregion

		#region Folder triggers

		/// <summary>
		/// Four numbers go into the body in the order 5, 9, 6, 10. In both dialects the same entry
		/// (78952 on Oracle, 81916 on SQL Server) comes before 9 and before 10.
		/// </summary>
		public static string FolderUpdateTrigger 
		{
			get {
				if (wpcommon.ConfigurationFileManager.NorneniaDbType.IsOracle()) 
				{
					// Format entry 55988 is the one DescUpdateTrigger's Oracle body uses for the
					// schema prefix.
					return PackedStringTable.ReadString(77362) + UriVariableDefinition + PackedStringTable.ReadString(78052)
						+ String.Format(PackedStringTable.ReadString(55988), wpcommon.ConfigurationFileManager.NorneniaDbSchemaDot)
						+ PackedStringTable.ReadString(78318) + 5.ToString()
						+ PackedStringTable.ReadString(78952) + 9.ToString()
						+ PackedStringTable.ReadString(65900) + 6.ToString()
						+ PackedStringTable.ReadString(78952) + 10.ToString()
						+ PackedStringTable.ReadString(79023);
				}
				else if (wpcommon.ConfigurationFileManager.NorneniaDbType == DatabaseType.MicrosoftSqlServer) 
				{
					return PackedStringTable.ReadString(79339) + UriVariableDefinition + PackedStringTable.ReadString(79927)
						+ String.Format(PackedStringTable.ReadString(58993), wpcommon.ConfigurationFileManager.NorneniaDbSchemaDot)
						+ PackedStringTable.ReadString(79976) + 5.ToString()
						+ PackedStringTable.ReadString(81916) + 9.ToString()
						+ PackedStringTable.ReadString(82001) + 6.ToString()
						+ PackedStringTable.ReadString(81916) + 10.ToString()
						+ PackedStringTable.ReadString(82257);
				}
				else
				{
					throw new ApplicationException("Database is undefined. (Maintenance)");
				}
			}
		}

		/// <summary>
		/// The Oracle body takes no schema prefix, while the SQL Server body formats one in through
		/// entry 58993.
		/// </summary>
		public static string FolderInsertTrigger 
		{
			get {
				if (wpcommon.ConfigurationFileManager.NorneniaDbType.IsOracle())
				{
					// Entry 84065 opens FolderDeleteTrigger's Oracle body as well.
					return PackedStringTable.ReadString(84065) + UriVariableDefinition + PackedStringTable.ReadString(84615);
				}
				else if 
					(wpcommon.ConfigurationFileManager.NorneniaDbType == DatabaseType.MicrosoftSqlServer)
				{
					// Entry 85357 is shared with LinkInsertTrigger's SQL Server body. Entry 58993
					// is the format used by every SQL Server body here that takes the schema
					// prefix.
					return PackedStringTable.ReadString(84853) + UriVariableDefinition + PackedStringTable.ReadString(85357)
						+ String.Format(PackedStringTable.ReadString(58993), wpcommon.ConfigurationFileManager.NorneniaDbSchemaDot)
						+ PackedStringTable.ReadString(85406);
				}
				else 
				{
					throw new ApplicationException("Database is undefined. (Maintenance)");
				}
			}
		}

		public static string FolderDeleteTrigger 
		{
			get {
				if (wpcommon.ConfigurationFileManager.NorneniaDbType.IsOracle())
				{
					return PackedStringTable.ReadString(84065) + UriVariableDefinition + PackedStringTable.ReadString(86590);
				}
				else if (wpcommon.ConfigurationFileManager.NorneniaDbType == DatabaseType.MicrosoftSqlServer)
				{
					return PackedStringTable.ReadString(86828) + UriVariableDefinition + PackedStringTable.ReadString(87264);
				}
				else 
				{
					throw new ApplicationException("Database is undefined. (Maintenance)");
				}
			}
		}
		#endregion

		#region Descriptor triggers

		public static string DescInsertTrigger 
		{
			get {
				if (wpcommon.ConfigurationFileManager.NorneniaDbType.IsOracle()) 
				{
					return PackedStringTable.ReadString(71540) + UriVariableDefinition + PackedStringTable.ReadString(88380);
				} 
				else if (wpcommon.ConfigurationFileManager.NorneniaDbType == DatabaseType.MicrosoftSqlServer) 
				{
					return PackedStringTable.ReadString(88902) + UriVariableDefinition + PackedStringTable.ReadString(89440)
						+ String.Format(PackedStringTable.ReadString(58993), wpcommon.ConfigurationFileManager.NorneniaDbSchemaDot)
						+ PackedStringTable.ReadString(89471);
				} 
				else 
				{
					throw new ApplicationException("Database is undefined. (Maintenance)");
				}
			}
		}

		public static string LinkInsertTrigger 
		{
			get {
				if (wpcommon.ConfigurationFileManager.NorneniaDbType.IsOracle()) 
				{
					return PackedStringTable.ReadString(71540) + UriVariableDefinition + PackedStringTable.ReadString(91121);
				} 	
				else if (wpcommon.ConfigurationFileManager.NorneniaDbType == DatabaseType.MicrosoftSqlServer) 
				{
					return PackedStringTable.ReadString(91521) + UriVariableDefinition + PackedStringTable.ReadString(85357)
						+ String.Format(PackedStringTable.ReadString(58993), wpcommon.ConfigurationFileManager.NorneniaDbSchemaDot)
						+ PackedStringTable.ReadString(92017);
				}
				else 
				{
					throw new ApplicationException("Database is undefined. (Maintenance)");
				}
			}
		}

		public static string DescDeleteTrigger 
		{
			get {
				if (wpcommon.ConfigurationFileManager.NorneniaDbType.IsOracle())
				{
					return PackedStringTable.ReadString(71540) + UriVariableDefinition + PackedStringTable.ReadString(93403);
				}
				else if (wpcommon.ConfigurationFileManager.NorneniaDbType == DatabaseType.MicrosoftSqlServer)
				{
					return PackedStringTable.ReadString(93925) + UriVariableDefinition + PackedStringTable.ReadString(94395);
				}
				else 
				{
					throw new ApplicationException("Database is undefined. (Maintenance)");
				}
			}
		}

		public static string LinkDeleteTrigger 
		{
			get {
				if (wpcommon.ConfigurationFileManager.NorneniaDbType.IsOracle())
				{
					return PackedStringTable.ReadString(71540) + UriVariableDefinition + PackedStringTable.ReadString(95983);
				}
				else if (wpcommon.ConfigurationFileManager.NorneniaDbType == DatabaseType.MicrosoftSqlServer)
				{
					return PackedStringTable.ReadString(96383) + UriVariableDefinition + PackedStringTable.ReadString(96811);
				}
				else 
				{
					throw new ApplicationException("Database is undefined. (Maintenance)");
				}
			}
		}
		#endregion

		#region Trigger life
		/// <summary>
		/// On Oracle this is the trigger's reference to the new row's URI column. Any other type
		/// gets the bare name "Uri", which SQL Server text prefixes with @. Unlike the trigger
		/// properties, this property never throws.
		/// </summary>
		public static string UriVariable 
		{
			get {
				if (wpcommon.ConfigurationFileManager.NorneniaDbType.IsOracle()) 
				{
					return ":new.URI";
				} 
				else 
				{
					return "Uri";
				}
			}
		}

		public static string UriVariableDefinition 
		{
			get {
				if (wpcommon.ConfigurationFileManager.NorneniaDbType.IsOracle()) 
				{
					// The Oracle declaration names a local "URI" that is initialised from
					// :new.URI.
					return String.Format(@"URI varchar(1024) := {0};",UriVariable);
				} 
				else 
				{
					// The SQL Server declaration fills @Uri from one row of INSERTED, or of
					// DELETED in a delete trigger, where INSERTED is empty. TOP 1 keeps a
					// multi-row change from failing on a subquery that returns several values.
					return String.Format(@"Declare @{0} varchar(1024) = coalesce((select top 1 {0} from INSERTED), (select top 1 {0} from DELETED))",UriVariable);
				}
			}
		}
		
		
		/// <summary>
		/// Every member has an explicit value, so adding or reordering members does not renumber
		/// the existing ones.
		/// </summary>
		public enum FtRequestSource: int {
			Folder = 0,
			LinkTable = 1,
			ArchiveUnit = 2,
			PermTable = 3,
			// Used by the hierarchy module's fulltext requests; the numbers are this project's own.
			Undefined = 4,
			PermTreeMasterView = 5,
			WholeRepository = 6,
			ArchiveBlock = 7,
		}
		
		/// <summary>
		/// Returns one dialect's script: an insert of the URI into FT_DOCS_REQUESTS, then, when
		/// isDocument is false, a second insert carrying hierarchyId and level, and finally a batch
		/// terminator.
		/// </summary>
		public static string GetInsertFTRequestSQL(int hierarchyId, bool isDocument, bool checkExistence, int level) {
			
			string result = String.Empty;
			string uriValue = "0";
			
			if (wpcommon.ConfigurationFileManager.NorneniaDbType.IsOracle()) {
				if (isDocument) {
					// Document
					uriValue = "1";
				}
			
			// The insert runs only when all_objects reports an object named FT_DOCS_REQUESTS, so
			// the statement does not fail where that table is missing. NorneniaDbSchemaDot is
			// written directly before the table name, and {1} supplies :new.URI as the value.
			result = String.Format(@" BEGIN
declare
fulltext_tb_count integer;
begin
select count(*) into fulltext_tb_count from all_objects where object_name like 'FT_DOCS_REQUESTS';
if fulltext_tb_count<>0 then
insert into {0}FT_DOCS_REQUESTS(Uri) values ({1});
end if; end;

", wpcommon.ConfigurationFileManager.NorneniaDbSchemaDot, UriVariable, hierarchyId, uriValue, 
					Convert.ToInt32(checkExistence), level);
			
				
				// Additional trigger for URI folder
				if (!isDocument) {
					// The new id from the schema's UTILS.GetNewIdForFt is selected into :new.URI
					// and then reused as ID. For example, hierarchyId 7 and level 2 give "values
					// (7,2,:new.URI,0,sysdate,'INSERT', '0')".
					result += String.Format(@"

BEGIN
select {0}UTILS.GetNewIdForFt('FT_DOCS_REQUESTS') N into {1} from dual;
declare
fulltext_tb_count integer;
begin
select count(*) into fulltext_tb_count from all_objects where object_name like 'FT_DOCS_REQUESTS';
if fulltext_tb_count<>0 then
insert into FT_DOCS_REQUESTS
(HIERARCHY_ID,CURRENT_LEVEL,ID,COLUMN_ID,CREATED,ACTION, URI) values
({2},{4},{1},0,sysdate,'INSERT', '0');
end if; end;
end;
", wpcommon.ConfigurationFileManager.NorneniaDbSchemaDot, UriVariable, hierarchyId, System.Convert.ToInt32(checkExistence), level);
				}
				
				// A line holding only "/" ends a PL/SQL unit for Oracle script runners.
				result += "\r\n/";
				
			} else {

				if (isDocument) {
					// Document
					uriValue = "ToUri";
				}

			// The leading line break is added outside the verbatim string, and the same holds
			// for the folder statement below.
			result = String.Format("\r\n" + @"INSERT INTO 
[{0}FT_DOCS_REQUESTS]
(Uri)
values (@{1})", wpcommon.ConfigurationFileManager.NorneniaDbSchemaDot, UriVariable, hierarchyId, uriValue, 
			                       System.Convert.ToInt32(checkExistence), level);
				
				// Additional trigger for URI folder
				if (!isDocument) {
					// This row sets HIERARCHY_ID from hierarchyId, CURRENT_LEVEL from level,
					// COLUMN_ID to 0 and CREATED to getdate(). Unlike the Oracle form, it lists no
					// URI column.
					result += String.Format("\r\n" + @"Insert into 
[{0}FT_DOCS_REQUESTS]
(HIERARCHY_ID,CURRENT_LEVEL,ID,COLUMN_ID,CREATED,ACTION)
values ({2},{4},'{1}',0,getdate(),'INSERT')", wpcommon.ConfigurationFileManager.NorneniaDbSchemaDot, UriVariable, hierarchyId, System.Convert.ToInt32(checkExistence), level);
				}

				// GO is a batch separator read by script tools, not a T-SQL statement.
				result +="\r\nGO";
			}

			return result;
		}
		
		
		public static string GetDescUriCursorSql(string sql, int hierarchyID, string cursorSuffix, bool checkExistence, int level) {
			
			if (wpcommon.ConfigurationFileManager.NorneniaDbType.IsOracle()) {
				// Oracle is checked before SQL Server, so Oracle callers get
				// NotImplementedException rather than the ApplicationException.
				throw new System.NotImplementedException();
			} else if (wpcommon.ConfigurationFileManager.NorneniaDbType == DatabaseType.MicrosoftSqlServer) {
				
				return string.Format(@"{0};
{2};
fetch RECORDSET into {3};",
				                     sql,
				                     UriVariable,
				                     GetInsertFTRequestSQL(hierarchyID, true, checkExistence, level),
				                     cursorSuffix);

			} else {
				throw new ApplicationException("Database is undefined. (Maintenance)");
			}
		}
		#endregion
		
		/// <summary>
		/// Drops the insert, update and delete triggers in that order, with one ExecuteNonQuery
		/// each on the same command. If one drop fails, it throws and the later drops do not run.
		/// For any type other than the two shown, the method does nothing and does not throw.
		/// </summary>
		public static void DeleteFulltextTriggers(NorneniaDBCommand cmd, string owner, string insertTrigger, 
		                                                                         string updateTrigger,
		                                                                         string deleteTrigger) {
			if (wpcommon.ConfigurationFileManager.NorneniaDbType == DatabaseType.MicrosoftSqlServer) 
			{
				// For example, schema "dbo" and trigger "FT_SITE_TU_INS" give "DROP TRIGGER
				// [dbo].[FT_SITE_TU_INS]".
				cmd.CommandText = String.Format("DROP TRIGGER [{0}].[{1}]",wpcommon.ConfigurationFileManager.NorneniaDbSchema, insertTrigger, owner);
				cmd.ExecuteNonQuery();
				cmd.CommandText = String.Format("DROP TRIGGER [{0}].[{1}]",wpcommon.ConfigurationFileManager.NorneniaDbSchema, updateTrigger,  owner);
				cmd.ExecuteNonQuery();
				cmd.CommandText = String.Format("DROP TRIGGER [{0}].[{1}]",wpcommon.ConfigurationFileManager.NorneniaDbSchema, deleteTrigger, owner);
				cmd.ExecuteNonQuery();
			} 
			else if (wpcommon.ConfigurationFileManager.NorneniaDbType.IsOracle()) 
			{
				// After the DROP, the text appends ";" and an empty block "BEGIN NULL; END;", each
				// part on its own line, so one command carries both.
				cmd.CommandText = String.Format("DROP TRIGGER {0}.{1}",wpcommon.ConfigurationFileManager.NorneniaDbSchema, insertTrigger, owner) + ";\r\nBEGIN\r\nNULL;\r\nEND;";
				cmd.ExecuteNonQuery();
				cmd.CommandText = String.Format("DROP TRIGGER {0}.{1}",wpcommon.ConfigurationFileManager.NorneniaDbSchema, updateTrigger, owner) + ";\r\nBEGIN\r\nNULL;\r\nEND;";
				cmd.ExecuteNonQuery();
				cmd.CommandText = String.Format("DROP TRIGGER {0}.{1}",wpcommon.ConfigurationFileManager.NorneniaDbSchema, deleteTrigger, owner) + ";\r\nBEGIN\r\nNULL;\r\nEND;";
				cmd.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Enables the three triggers in insert, update, delete order, one command each. A failure
		/// stops the later ones, and an unsupported type does nothing.
		/// </summary>
		public static void EnableFulltextTriggers(NorneniaDBCommand cmd, string owner, string tableName, string insertTrigger, 
		                                                                         string updateTrigger,
		                                                                         string deleteTrigger) {
			if (wpcommon.ConfigurationFileManager.NorneniaDbType == DatabaseType.MicrosoftSqlServer) 
			{
				// For example, schema "dbo", table "T" and trigger "FT_SITE_TU_INS" give "ALTER
				// TABLE [dbo].[T] ENABLE TRIGGER [FT_SITE_TU_INS]"; the Oracle form does not use
				// tableName.
				cmd.CommandText = string.Format("ALTER TABLE [{0}].[{1}] ENABLE TRIGGER [{3}]", wpcommon.ConfigurationFileManager.NorneniaDbSchema,
				                                tableName, owner, insertTrigger);
				cmd.ExecuteNonQuery();
				cmd.CommandText = string.Format("ALTER TABLE [{0}].[{1}] ENABLE TRIGGER [{3}]", wpcommon.ConfigurationFileManager.NorneniaDbSchema,
				                                tableName, owner, updateTrigger);
				cmd.ExecuteNonQuery();
				cmd.CommandText = string.Format("ALTER TABLE [{0}].[{1}] ENABLE TRIGGER [{3}]", wpcommon.ConfigurationFileManager.NorneniaDbSchema,
				                                tableName, owner, deleteTrigger);
				cmd.ExecuteNonQuery();
			} 
			else if (wpcommon.ConfigurationFileManager.NorneniaDbType.IsOracle()) 
			{
				cmd.CommandText = String.Format("ALTER TRIGGER {0}.{1} ENABLE",wpcommon.ConfigurationFileManager.NorneniaDbSchema, insertTrigger, owner) + ";\r\nBEGIN\r\nNULL;\r\nEND;";
				cmd.ExecuteNonQuery();
				cmd.CommandText = String.Format("ALTER TRIGGER {0}.{1} ENABLE",wpcommon.ConfigurationFileManager.NorneniaDbSchema, updateTrigger, owner) + ";\r\nBEGIN\r\nNULL;\r\nEND;";
				cmd.ExecuteNonQuery();
				cmd.CommandText = String.Format("ALTER TRIGGER {0}.{1} ENABLE",wpcommon.ConfigurationFileManager.NorneniaDbSchema, deleteTrigger, owner) + ";\r\nBEGIN\r\nNULL;\r\nEND;";
				cmd.ExecuteNonQuery();
			}
		}
		
		
		/// <summary>
		/// The site name is cut to 30 characters. On Oracle, whose names are at most 30 characters,
		/// it is cut further so that "FT_", the site, the suffix and "_INS", "_UPD" or "_DEL" fit
		/// in 30. For example, a 40-character site with suffix "_TU" keeps 20 characters there.
		/// A null siteName throws.
		/// </summary>
		public static void GetTriggerName(string siteName, string suffix, out string insertTrigger, out string updateTrigger,
		                                  out string deleteTrigger) {
			
			const int maxLen = 30;
			// One subtraction serves all three names because "_INS", "_UPD" and "_DEL" are each 4
			// long. suffix.Length is read only on Oracle, so a null suffix throws there. If the
			// suffix is longer than 23 characters, siteLen goes negative and Substring throws
			// ArgumentOutOfRangeException.
			int siteLen = wpcommon.ConfigurationFileManager.IsOracle ? maxLen - "FT_".Length - suffix.Length - "_INS".Length : maxLen;
			
			// Math.Min keeps a short site whole: "ARCHIVE" becomes "FT_ARCHIVE", and with suffix
			// "_TU" the insert name is "FT_ARCHIVE_TU_INS".
			string tablename = "FT_" + siteName.Substring(0, Math.Min(siteName.Length, siteLen));
			
			insertTrigger = tablename + suffix + "_INS";
			updateTrigger = tablename + suffix + "_UPD";
			deleteTrigger = tablename + suffix + "_DEL";
		}
		
		
		/// <summary>
		/// Every occurrence of the marker is replaced, matched case-sensitively, and text without
		/// it comes back unchanged. A null replace removes the marker, and a null triggerSQL
		/// throws.
		/// </summary>
		public static string ReplaceIgnoreStatus(string triggerSQL, string replace) {
			return triggerSQL.Replace("#IGNORE_STATUS_SQL#", replace);
		}
		
		/// <summary>
		/// On SQL Server, owner is written directly before UTILS, so owner "dbo." gives
		/// "dbo.UTILS.TfnIgnoreInsertIntoFTables(CL.Code) = 1 AND D.Marked = 0". The condition
		/// refers to aliases CL and D, so it only fits a query that defines them. Every other type
		/// uses the table entry, filled with "D" for descriptors or ":new".
		/// </summary>
		public static string MakeColumnIgnoreStatus(string owner, bool forDesc) {
			
			if (wpcommon.ConfigurationFileManager.IsMSSQL) {
				return string.Format("{0}UTILS.TfnIgnoreInsertIntoFTables(CL.Code) = 1 AND D.Marked = 0", owner);
			} else {
				return string.Format(PackedStringTable.ReadString(101738),
				                     forDesc ? "D" : @":new");
			}
		}
	}
}
