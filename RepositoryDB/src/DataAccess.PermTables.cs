/*
 * Runs the database-side setup for a repository's permission tables and archive units, all on the
 * caller's connection and transaction. CreateRulePermTable and CreatePreprocessedPermTable turn
 * repository settings into stored-procedure parameters; the first returns output strings through
 * ref arguments, and the second ends by calling CreateOrAlterPreprocessedTable. UpsertEntryValue
 * and InsertEntryIfMissing call a GetNextId procedure and use a zero or null answer to decide
 * whether to insert a row. CreateArchiveUnit picks an unused unit id across every archive, creates
 * the unit through the configuration service, then hands off to SynchronizeUnitTables, which
 * aligns fields of the tables that already exist.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using HierarchyCommon;
using Nornenia.DB; using static Nornenia.DB.DBAccess;

namespace RepositoryDB
{
	public partial class DataAccess : IRepositoryDataAccess2
	{
		/// <summary>
		/// Runs the schema-prefixed CreatePermTable procedure and returns the value from
		/// cmd.Execute. The four ref strings are overwritten from output parameters afterwards, so
		/// the procedure's own error text arrives in errorMessage rather than as an exception.
		/// schema is concatenated with no separator, so "dbo." yields "dbo.CreatePermTable".
		/// </summary>
		public int CreateRulePermTable(DBConnectionLogger con, IDbTransaction trans, string schema,
		                               string owner, string tableName, string objectType, string primaryKey, bool isView, int classificationHierarchyID,
		                               string componentID, RepositorySecurityMode securityMode, string customPermTable, ref string permTables,
		                               ref string permTriggers, ref string ACLForeignKey, ref string errorMessage)
		{
			int result = 0;

			string procName = string.Format("{0}CreatePermTable", schema);
			Dictionary<string, object> args = new Dictionary<string, object>();
			args.Add("@a_OWNER", owner);
			args.Add("@a_TABLENAME", tableName);
			args.Add("@a_TYPE", objectType);
			// On Oracle the view flag is sent as a number (true becomes 1, false becomes 0). Other
			// providers get the bool itself.
			if (con.IsOracle)
			{
				args.Add("@a_PK", primaryKey);
				args.Add("@a_ISVIEW", Convert.ToDecimal(isView));
			}
			else
			{
				args.Add("@a_PK", primaryKey);
				args.Add("@a_ISVIEW", isView);
			}

			// A hierarchy id of 0 means none and is sent as database NULL, not as 0.
			if(classificationHierarchyID == 0)
				args.Add("@a_CLASSIFICATIONHIERARCHYID", DBNull.Value);
			else
				args.Add("@a_CLASSIFICATIONHIERARCHYID", classificationHierarchyID);
			
			args.Add("@a_COMPONENTID", componentID);
			args.Add("@a_RepositorySecurityMode", securityMode);
			args.Add("@a_ACLID", null);
			// Null and empty names both become NULL, so the procedure sees one "no custom table"
			// value.
			if (string.IsNullOrEmpty(customPermTable))
				args.Add("@a_CustomPermTable", DBNull.Value);
			else
				args.Add("@a_CustomPermTable", customPermTable);

			using (DBCommandBuilderLogger.StoredProcedure cmd = con.CreateProcLogger(trans, procName, args))
			{
				// The declared sizes (50, 400, 400 and 2000) cap the length of the text the
				// procedure can return in each output.
				cmd.AddParam("@ret", DbType.Int32, ParameterDirection.Output);
				cmd.AddParam("@new_id", DbType.Int32, ParameterDirection.Output);
				cmd.AddParam("@a_PERMTABLENAME", DbType.AnsiString, ParameterDirection.Output, 50);
				cmd.AddParam("@a_PERMTRIGGERS", DbType.AnsiString, ParameterDirection.Output, 400);
				cmd.AddParam("@a_ACLFOREIGNKEY", DbType.AnsiString, ParameterDirection.Output, 400);
				cmd.AddParam("@a_ERRORMESSAGE", DbType.AnsiString, ParameterDirection.Output, 2000);

				result = cmd.Execute();

				// If an output comes back as DBNull, ToString yields an empty string, so the ref
				// values are empty rather than null in that case.
				permTables = cmd.GetParamValue("@a_PERMTABLENAME").ToString();
				permTriggers = cmd.GetParamValue("@a_PERMTRIGGERS").ToString();
				ACLForeignKey = cmd.GetParamValue("@a_ACLFOREIGNKEY").ToString();
				errorMessage = cmd.GetParamValue("@a_ERRORMESSAGE").ToString();
			}

			return result;
		}

		public int CreatePreprocessedPermTable(DBConnectionLogger con, IDbTransaction trans, 
				Repository repository, ref string errorMessage)
		{
			int result = 0;

			// The schema comes from configuration here, not from a caller argument as in
			// CreateRulePermTable.
			string procName = string.Format("{0}CreaPreprocessedPermTable", wpcommon.ConfigurationFileManager.NorneniaDbSchemaDot);
			using (DBCommandLogger cmd = con.CreateCommandLogger(null, procName))
			{
				// The command is created without a transaction and attached to trans here, so the
				// procedure joins the caller's transaction.
				cmd.Transaction = trans;
				cmd.CommandType = CommandType.StoredProcedure;

				// ACLID param
				string aclid = cmd.AddParameterIn("@a_ACLID", DbType.Int32, repository.defaultACLID);

				// new_ID param
				string new_ID = cmd.AddParameterOut("@a_NEW_ID", DbType.Int32);

				// REP_ID param
				cmd.AddParameterOut("@a_REPID", DbType.Int32);

				// COMPID param
				string compId = cmd.AddParameterIn("@a_COMPID", DbType.AnsiString, repository.ComponentID);

				// SECURITYMODE param
				string securityMode = cmd.AddParameterIn("@a_REPSECURITYMODE", DbType.Int32, repository.SecurityMode);

				// OWNER param
				string owner = cmd.AddParameterIn("@a_OWNER", DbType.String, repository.owner);

				// DESCTABLENAME param
                if ((repository.repositoryObjectType == RepositoryObjectType.SPIDER) ||
                    (repository.repositoryObjectType == RepositoryObjectType.SYSTEMTABLE) ||
                    (repository.repositoryObjectType == RepositoryObjectType.TABLEWITHTABLETYPE))
					cmd.AddParameterIn("@a_REPDESCTABLENAME", DbType.String, repository.descTableName);
				else
					cmd.AddParameterIn("@a_REPDESCTABLENAME", DbType.String, repository.tableName);

				// The enum member's name is sent, so RepositoryObjectType.SPIDER arrives as the
				// text "SPIDER".
				string objectType = cmd.AddParameterIn("@a_REPOBJECTTYPE", DbType.String, repository.repositoryObjectType.ToString());

				string classificationHierarchyID = cmd.AddParameterIn("@a_REPCLASSIFICATIONHIERARCHYID", DbType.Int32, repository.classificationHierarchyID);

				// With a preprocessed structure, the table name, the SQL and the custom column
				// list are all sent. Without one, only the SQL and column parameters are added,
				// both as NULL.
				if (repository.PreprocessedPermStructure != null)
				{
					// PERMTABLENAME param
					string PermTableName = cmd.AddParameterIn("@a_PREPROCESSEDPERMTABLENAME", DbType.String, repository.PreprocessedPermStructure.PermTableStruct.Name);

					// PERMTABLESQL param
					if (!string.IsNullOrEmpty(repository.PreprocessedPermStructure.PreprocessedPermSQL))
					{
						// The SQL text is sent as UTF-8 bytes in a binary parameter. An accented
						// character such as "é" takes two bytes.
						byte[] permTableSQL = new UTF8Encoding().GetBytes(repository.PreprocessedPermStructure.PreprocessedPermSQL);
						string PermSQL = cmd.AddParameterIn("@a_PREPROCESSEDPERMSQL", DbType.Binary, permTableSQL);
					}
					else
					{
						string PermSQL = cmd.AddParameterIn("@a_PREPROCESSEDPERMSQL", DbType.Binary, DBNull.Value);
					}

					//CustomColumns param
					if (repository.PreprocessedPermStructure.CustomColumns.Count > 0)
					{
						// Each column is followed by a comma, so ["A","B"] becomes "A,B," with a
						// trailing comma.
						string customColumns = "";
						foreach (string item in repository.PreprocessedPermStructure.CustomColumns)
						{
							string field = item;
							customColumns = customColumns + field + ",";
						}

						string PreprocessedPermStructure_CustomColumns = cmd.AddParameterIn("@a_CUSTOMCOLUMNS", DbType.String, customColumns);
					}
					else
					{
						string PreprocessedPermStructure_CustomColumns = cmd.AddParameterIn("@a_CUSTOMCOLUMNS", DbType.String, DBNull.Value);
					}
				}
				else
				{
					string PreprocessedPermSQL = cmd.AddParameterIn("@a_PREPROCESSEDPERMSQL", DbType.String, DBNull.Value);
					string PreprocessedPermStructure_CustomColumns = cmd.AddParameterIn("@a_CUSTOMCOLUMNS", DbType.String, DBNull.Value);
				}


				// The procedure runs before CreateOrAlterPreprocessedTable, and both run in the
				// same transaction.
				int returnValue = cmd.ExecuteNonQuery();

				CreateOrAlterPreprocessedTable(con, trans, repository.owner, repository);
			}

			return result;
		}

		/// <summary>
		/// Asks GetNextId about tableName. A result of 0 or no row inserts a transfer-columns
		/// config row. Any other value updates the rows whose TABLE_NAME matches, setting only
		/// REPC_REPTID; repId is written only by the insert.
		/// </summary>
		private int UpsertEntryValue(DBConnectionLogger con, IDbTransaction trans, string schema, string tableName, int repId, int repTableId)
		{
			int result = 0;


			string procName = string.Format("{0}GetNextId", schema);
			Dictionary<string, object> args = new Dictionary<string, object>();
			args.Add("@TABLE_NAME", tableName);

			int nextId = 0;
			using (var cmd = NorneniaDBCommandBuilder.SelectCommand(con, trans, procName, args))
			{
				object newId = cmd.ExecuteScalar();
				// A null scalar leaves nextId at 0, so "no row" and "id 0" both take the insert
				// path.
				if (newId != null)
				{
					nextId = Convert.ToInt32(newId);
				}
			}


			if (nextId == 0)
			{
				args = new Dictionary<string, object>();
				args.Add("@REPC_REPID", repId);
				args.Add("REPC_REPTID", repTableId);
				args.Add("@TABLE_NAME", tableName);
				using (DBCommandBuilderLogger.Insert cmd = con.CreateInsertLogger(trans, string.Format("{0}REPOSITORYTRANSFERCOLUMNSCONFIG", schema), args))
				{
					cmd.Execute();
				}
			}
			else
			{
				using (DBCommandBuilderLogger.Update cmd = con.CreateUpdateLogger(trans, string.Format("{0}REPOSITORYTRANSFERCOLUMNSCONFIG", schema)))
				{
					cmd.AddConditionEqual("TABLE_NAME", DbType.AnsiString, tableName);
					cmd.AddSet("REPC_REPTID", DbType.Int32, repTableId);
					cmd.Execute();
				}
			}

			return result;
		}

		/// <summary>
		/// The procedure name is tableName followed by GetNextId, with sourceTableName as its
		/// argument. A row is inserted only when the answer is 0 or null. The method returns that
		/// insert's Execute result, or 0 when nothing is inserted.
		/// </summary>
		private int InsertEntryIfMissing(DBConnectionLogger con, IDbTransaction trans, string tableName, string sourceTableName)
		{
			int result = 0;

			string procName = string.Format("{0}GetNextId", tableName);
			Dictionary<string, object> args = new Dictionary<string, object>();
			args.Add("@pk_name", sourceTableName);

			int nextId = 0;
			using (var cmd = NorneniaDBCommandBuilder.SelectCommand(con, trans, procName, args))
			{
				object newId = cmd.ExecuteScalar();
				if (newId != null)
				{
					nextId = Convert.ToInt32(newId);
				}
			}

			if (nextId == 0)
			{
				args = new Dictionary<string, object>();
				args.Add("@REPC_SOURCETABLE", sourceTableName);
				args.Add("@REPC_DESTINATIONTABLE", null);
				args.Add("@REPC_COLUMN3", 0);
				args.Add("@REPC_COLUMN4", null);
				using (DBCommandBuilderLogger.Insert cmd = con.CreateInsertLogger(trans, tableName, args))
				{
					result = cmd.Execute();
				}
			}

			return result;
		}
		
        private int CreateArchiveUnit(Nornenia.Archive.INorneniaArchive norneniaArchive, Nornenia.Archive.Config.Client.ConfigurationService configurationService, Nornenia.Archive.Config.Client.Archive archive, Nornenia.DB.DBAccess.DBConnectionLogger con, System.Data.IDbTransaction trans, HierarchyCommon.NorneniaArchiveUnitComponent component, HierarchyCommon.LoaderImportArguments importArguments)
		{
			using (Nornenia.DB.DBAccess.DBContextLogger context = con.CreateContextLogger())
			{
				// Units from every archive are collected so the new id is unique across archives,
				// not only within the target archive.
				Nornenia.Archive.Config.Client.Archive[] archives = configurationService.GetArchives();
				List<Nornenia.Archive.Config.Client.Archive.Unit> allUnits = new List<Nornenia.Archive.Config.Client.Archive.Unit>();
				foreach (Nornenia.Archive.Config.Client.Archive currentArchive in archives)
				{
					Nornenia.Archive.Config.Client.Archive.Unit[] archiveUnits = configurationService.GetUnits(currentArchive.Id);
					if (archiveUnits != null)
					{
						allUnits.AddRange(archiveUnits);
					}

				}

				Nornenia.Archive.Config.Client.Archive.Unit[] units = configurationService.GetUnits(archive.Id);
				Nornenia.Archive.Config.Client.Archive.Unit templateUnit = null;
				// Only Municipi and Privodor pick a template unit. Any other area code leaves
				// templateUnit null, so the component's own HSM schemes are kept.
				switch (importArguments.AreaCode)
				{
					// When GetUnits returns null, templateUnit stays null here too.
					case AreaCode.Municipi:
						// FirstOrDefault returns null when the archive has no units, and the
						// component schemes then apply. If GetUnits returns null, templateUnit
						// stays null as well.
						templateUnit = units == null ? null : units.FirstOrDefault();
						break;
					case AreaCode.Privodor:
						// Picks the unit named exactly "Imports". If there is none, templateUnit
						// stays null and the component's schemes apply.
						templateUnit = units == null ? null : units.FirstOrDefault(unit => unit.Name == "Imports");
						break;
				}

				// Takes the first gap between the smallest and largest existing id, otherwise max
				// + 1. Ids 1,2,4,7 give a range 1..7 with missing 3,5,6, so 3. Ids 1,2,3 give 4.
				// No units give 1. Ids below the smallest are never used: with ids 3,4 the result
				// is 5. The cast to short assumes ids fit in that range.
				short newUnitId = 1;
				if (allUnits.Count > 0)
				{
					List<int> unitIds = allUnits.Select(unit => (int)unit.Id).ToList();
					List<int> sortedIds = unitIds.OrderBy(id => id).ToList();
					List<int> missingIds = Enumerable.Range(sortedIds.First(), sortedIds.Last() - sortedIds.First() + 1).Except(sortedIds).ToList();
					if (missingIds != null && missingIds.Count > 0)
					{
						newUnitId = (short)missingIds.First();
					}
					else
					{
						newUnitId = (short)(allUnits.Max(unit => unit.Id) + 1);
					}

				}

				// Scheme precedence is a nonzero import argument first, then the template unit,
				// then the component's own value. The temporary scheme has no template fallback
				// and defaults to -1.
				int hsmSchemeContent = component.HsmSchemeContent;
				int hsmSchemeExtension = component.HsmSchemeExtension;
				if (templateUnit != null)
				{
					hsmSchemeContent = templateUnit.HsmSchemeContent;
					hsmSchemeExtension = templateUnit.HsmSchemeExtension;
				}

				Nornenia.Archive.Config.Client.Archive.Unit newUnit = component;
				newUnit.Id = newUnitId;
				newUnit.HsmSchemeContent = importArguments.HsmSchemeForCont != 0 ? importArguments.HsmSchemeForCont : hsmSchemeContent;
				newUnit.HsmSchemeExtension = importArguments.HsmSchemeForExt != 0 ? importArguments.HsmSchemeForExt : hsmSchemeExtension;
				newUnit.HsmSchemeTemporary = importArguments.HsmSchemeForTemp != 0 ? importArguments.HsmSchemeForTemp : -1;
				newUnit.FileStorageType = Nornenia.Archive.NorneniaConfigSection.Archive.StorageType.PERSISTENT;
				newUnit.Status = Nornenia.ComponentStatus.ComponentActive;
				
				// Every unit is created empty, and table creation is skipped. Any name other than
				// "Contents" also gets NoCopyArchiveUnit.
				Nornenia.Archive.Config.UnitCreationOptions creationOptions = Nornenia.Archive.Config.UnitCreationOptions.EmptyArchiveUnit | Nornenia.Archive.Config.UnitCreationOptions.SkipCreateTables;
				if (component.Name != "Contents")
				{
					creationOptions |= Nornenia.Archive.Config.UnitCreationOptions.NoCopyArchiveUnit;
				}

				Nornenia.API.Loader.SystemArchiveUnitName systemUnitName = 0;
				// Names that do not parse as a SystemArchiveUnitName add NoConfImpExp.
				// Enum.TryParse also accepts numeric text, so a name like "2" counts as parsed.
				if (!Enum.TryParse(component.Name, out systemUnitName))
				{
					creationOptions |= Nornenia.Archive.Config.UnitCreationOptions.NoConfImpExp;
				}

				CreateTableJumper tableJumper = new CreateTableJumper();
				configurationService.CreateUnit(archive.Id, newUnit, creationOptions, tableJumper, context);
				// The component is flagged for drop and given the new id. The configuration is
				// then reset before SynchronizeUnitTables looks up the new unit's table names.
				component.ExecuteDropArchiveUnit = true;
				component.Id = newUnitId;
				Nornenia.Archive.NorneniaArchiveAccessInt.ResetConfiguration(Nornenia.Archive.Common.NorneniaArchiveConnect.ConfigFile, false, true, true, context);
				SynchronizeUnitTables(archive, con, trans, archive.DBSchema, component, importArguments);
				// The short id is widened to the int return value.
				return newUnitId;
			}
		}

		/// <summary>
		/// Looks up the external-files table name once for the unit, then walks the component's
		/// tables. Only tables found as schema + "_" + name are synchronized. With schema "ARC" and
		/// table "DOCS", "ARC_DOCS" is checked, and tables that are not found are skipped without
		/// error.
		/// </summary>
		private void SynchronizeUnitTables(Nornenia.Archive.Config.Client.Archive archive, Nornenia.DB.DBAccess.DBConnectionLogger con, System.Data.IDbTransaction trans, string schema, HierarchyCommon.NorneniaArchiveUnitComponent component, HierarchyCommon.LoaderImportArguments importArguments)
		{
			using (Nornenia.DB.DBAccess.DBContextLogger context = con.CreateContextLogger())
			{
				System.String externalFilesTableName = importArguments.ConfigurationService.GetTableName(archive.Id, component.Id, Nornenia.Archive.Config.TableType.TABLE_EXTERNAL_FILES, con, trans);
				using (List<HierarchyCommon.TableStructure>.Enumerator tableEnumerator = component.ArchiveUnitTables.GetEnumerator())
				{
					while (tableEnumerator.MoveNext())
					{
						HierarchyCommon.TableStructure table = tableEnumerator.Current;

						if (con.TableExists(schema + ("_" + table.Name), trans))
						{
							SynchronizeTableFields(con, trans, archive.DBSchema, component, table, externalFilesTableName);
						}
					}
				}
				
                // The configuration is reset again after the field changes, inside the same
                // context.
                Nornenia.Archive.NorneniaArchiveAccessInt.ResetConfiguration(Nornenia.Archive.Common.NorneniaArchiveConnect.ConfigFile, false, true, true, context);
			}
		}
	}
}
