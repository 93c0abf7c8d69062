/*
 * Rebuilds the database triggers that queue full-text requests for a repository table, and writes
 * full-text requests for documents through a stored procedure. ApplyFulltextTriggers drops the
 * three named triggers and runs the caller's archive-unit or link-table command. Outside Oracle,
 * when permissions are enabled or a rebuild is requested, it recreates the triggers from
 * FulltextTrigger format templates filled with SQL from BuildFulltextSql, key and link column
 * declarations, and permission and ignore-status fragments chosen per request source.
 * CreateDocumentFulltextRequest runs one stored-procedure call per element id, either on a
 * connection it opens itself or on the caller's connection and transaction.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Serialization;
using Nornenia.API;
using Nornenia.API.Fulltext;
using Nornenia.Archive.API;
using Nornenia.Archive.Common;
using Nornenia.DB;
using Nornenia.DB; using static Nornenia.DB.DBAccess;
using HierarchyCommon;
using workplace;
using wpcommon;
using AppCore;
using XmlException = Nornenia.DB.DBAccess.XmlException;
using log4net;
using inPoint.Common;
using Ixvavik.Auditing;

namespace HierarchyModule
{
	public partial class HierarchyModule : MarshalByRefObject, IModuleModel
	{
		/// <summary>
		/// Every step shares triggerCommand and runs in a fixed order: drop the named triggers, run
		/// the source command with empty names, collect foreign keys, build key and link
		/// declarations, create triggers per source, then enable them. When applyPermissions leaves
		/// permissions off and rebuildPermissions is false, the method ends after the first
		/// command, with no trigger created or enabled.
		/// </summary>
		private void ApplyFulltextTriggers(NorneniaDBConnection connection, NorneniaDBCommand triggerCommand
			, NorneniaDBCommand archiveUnitCommand, NorneniaDBCommand linkTableCommand, string schema
			, string tableName, string uidColumnName, string descTableName
			, FulltextTrigger.FtRequestSource requestSource, string columnName
			, bool applyPermissions, short databaseId, bool rebuildPermissions, Repository repository
			, FulltextTrigger.FtRequestSource oldType, string triggerUri, string triggerGuid)
		{
			// The filter matches the column named by columnName and is used further down to find
			// the key column in the loaded table structure.
			ColumnNameFilter columnFilter = new ColumnNameFilter();
			columnFilter.ColumnName = columnName;
			string insertTriggerName;
			string updateTriggerName;
			string deleteTriggerName;
			// The insert, update and delete names all come from triggerUri and triggerGuid, and
			// the same three names are used for dropping, creating and enabling, so the three
			// steps always act on the same triggers.
			FulltextTrigger.GetTriggerName(triggerUri, triggerGuid
				, out insertTriggerName, out updateTriggerName, out deleteTriggerName);

			FulltextTrigger.DeleteFulltextTriggers(triggerCommand
				, schema, insertTriggerName
				, updateTriggerName, deleteTriggerName);
			//Delete then create triggers.
			if (requestSource == FulltextTrigger.FtRequestSource.ArchiveUnit ||
				requestSource == FulltextTrigger.FtRequestSource.Undefined)
			{
				// Undefined is handled like ArchiveUnit here, and PermTable and Folder run neither
				// command. With permissions or a rebuild active, the same command runs again
				// further down with the real trigger names.
				ExecuteTriggerCommand(archiveUnitCommand, schema, tableName, "", "", "");
			}
			else if (requestSource == FulltextTrigger.FtRequestSource.LinkTable)
			{
				ExecuteRepositoryTriggerCommand(linkTableCommand, databaseId, tableName, "", "", "");
			}

			// On Oracle only the drop and the command above take effect, so the triggers stay
			// dropped whatever the flags say.
			if (ConfigurationFileManager.IsOracle)
			{
				return;
			}

			//load permission information.
			string triggerSql = "";
			string referenceSql = "";
			Dictionary<int, string> foreignKeys = null;
			int levelCount = 0;
			// TryCollectForeignKeys fills foreignKeys with integer keys mapped to column captions.
			// applyPermissions can switch its result off, but never on.
			bool permissionsEnabled = TryCollectForeignKeys(repository.repositoryID, out foreignKeys, out levelCount);

			if (!applyPermissions)
				permissionsEnabled = false;
			// rebuildPermissions alone also enters this block. Key declarations and the PermTable
			// trigger are still built, but the per-source trigger switch needs permissionsEnabled.
			if (permissionsEnabled | rebuildPermissions)
			{
				if (requestSource == FulltextTrigger.FtRequestSource.ArchiveUnit ||
					requestSource == FulltextTrigger.FtRequestSource.Undefined)
				{
					ExecuteTriggerCommand(archiveUnitCommand, schema, tableName
						, insertTriggerName, updateTriggerName, deleteTriggerName);
				}
				else if (requestSource == FulltextTrigger.FtRequestSource.LinkTable)
				{
					ExecuteRepositoryTriggerCommand(linkTableCommand, databaseId, tableName
						, insertTriggerName, updateTriggerName, deleteTriggerName);
				}

				// On databases other than SQL Server the column name is empty, so the rebuild SQL
				// built for PermTable leaves the column out.
				string mssqlColumnName = ConfigurationFileManager.NorneniaDbType == DatabaseType.MSSQLSERVER ? columnName : "";
				string keyTableDeclaration = "";
				string keyColumnName = "";
				string keyJoin = "";

				string linkTableDeclaration = "";
				string linkCondition = "";
				string linkJoin = "";

				// On other databases the key and link parts stay empty strings, and the templates
				// receive empty text in those placeholders.
				if (connection.IsMSSQL)
				{
					// Key column parts are built for every source except PermTable, and for
					// PermTable only when the repository security mode is ArchiveUnit.
					if (requestSource != FulltextTrigger.FtRequestSource.PermTable || repository.SecurityMode == RepositorySecurityMode.ArchiveUnit)
					{
						TableStructure tableStructure = null;
						// For link tables the key column is looked up in the repository's
						// description table, not in the link table itself.
						if (requestSource == FulltextTrigger.FtRequestSource.LinkTable)
						{
							tableStructure = RepositoryDB.DataAccess.GetTableStructure(schema, repository.descTableName);
						}
						else
						{
							tableStructure = RepositoryDB.DataAccess.GetTableStructure(schema, tableName);
						}
						ColumnStructure column = tableStructure.Columns.FirstOrDefault(columnFilter.MatchesColumn);
						// The key declaration is typed from the matched column's DDL.
						// keyColumnName and keyJoin reuse the same column name, so all three
						// describe one column.
						keyTableDeclaration = PackedStringTable.ReadString(53833) + tableStructure.GetSqlColumnVariableDDL(column);

						keyColumnName = columnName;
						keyJoin = PackedStringTable.ReadString(50227) + columnName;

						// Link parts are built for sources other than ArchiveUnit and PermTable,
						// from the structure of tableName itself, where the foreign-key columns
						// are looked up by caption.
						if (requestSource != FulltextTrigger.FtRequestSource.ArchiveUnit && requestSource != FulltextTrigger.FtRequestSource.PermTable)
						{
							tableStructure = RepositoryDB.DataAccess.GetTableStructure(schema, tableName);

							List<string> addedCaptions = new List<string>();

							// addedCaptions keeps one entry per caption even when several keys
							// share it. For example, keys {1:"A", 2:"B", 3:"A"} add a declaration,
							// condition and join for A and B only, in the dictionary's enumeration
							// order.
							foreach (int key in foreignKeys.Keys)
							{
								ColumnCaptionFilter captionFilter = new ColumnCaptionFilter();
								captionFilter.Caption = foreignKeys[key];
								if (!addedCaptions.Contains(captionFilter.Caption))
								{
									column = tableStructure.Columns.FirstOrDefault(captionFilter.MatchesCaption);
									linkTableDeclaration += PackedStringTable.ReadString(53833) + tableStructure.GetSqlColumnVariableDDL(column);
									linkCondition += PackedStringTable.ReadString(53840) + captionFilter.Caption;
									linkJoin += PackedStringTable.ReadString(53833) + captionFilter.Caption;
									addedCaptions.Add(captionFilter.Caption);
								}
							}
						}
					}
				}

				if (permissionsEnabled)
				{
					bool hasLocalPermColumn = false;
					bool hasGlobalPermColumn = false;
					string localPermStart = string.Empty;
					string localPermEnd = string.Empty;
					string globalPermStart = string.Empty;
					string globalPermEnd = string.Empty;

					// The local permission column is checked only on archive-unit tables, and the
					// global one only on undefined and link tables. Folder tables check neither,
					// so both of their start and end pairs fall back to the shared default
					// fragment.
					if (requestSource == FulltextTrigger.FtRequestSource.ArchiveUnit)
					{
						hasLocalPermColumn = connection.CheckTableColumn(null
							, schema + PackedStringTable.ReadString(1545) + tableName
							, PackedStringTable.ReadString(53849));
					}
					if (requestSource == FulltextTrigger.FtRequestSource.Undefined ||
						requestSource == FulltextTrigger.FtRequestSource.LinkTable)
					{
						hasGlobalPermColumn = connection.CheckTableColumn(null
							, schema + PackedStringTable.ReadString(1545) + tableName
							, PackedStringTable.ReadString(18908));
					}

					//make ignore flag text, add the where clause before start status
					string descIgnoreFlag = "";
					string linkIgnoreFlag = "";

					// descIgnoreFlag is set only for ArchiveUnit and linkIgnoreFlag only for
					// Undefined, each only when the table has the checked column. Otherwise
					// ReplaceIgnoreStatus receives empty text.
					if (requestSource == FulltextTrigger.FtRequestSource.ArchiveUnit)
					{
						if (connection.CheckTableColumn(null
							, schema + PackedStringTable.ReadString(1545) + tableName
							, PackedStringTable.ReadString(42591)))
						{
							descIgnoreFlag = FulltextTrigger.MakeColumnIgnoreStatus(schema, true);
						}
					}
					if (requestSource == FulltextTrigger.FtRequestSource.Undefined)
					{
						if (connection.CheckTableColumn(null
							, schema + PackedStringTable.ReadString(1545) + tableName
							, PackedStringTable.ReadString(42591)))
						{
							linkIgnoreFlag = FulltextTrigger.MakeColumnIgnoreStatus(schema, false);
						}
					}

					// The start and end fragments are placed around the permission part of the
					// update templates, and the database type picks which pair of fragments is
					// used.
					if (hasLocalPermColumn)
					{
						if (DatabaseTypeExtension.IsOracle(ConfigurationFileManager.NorneniaDbType))
						{
							localPermStart = PackedStringTable.ReadString(53870);
							localPermEnd = PackedStringTable.ReadString(53901);
						}
						else
						{
							localPermStart = PackedStringTable.ReadString(53932);
							localPermEnd = PackedStringTable.ReadString(53957);
						}
					}
					else
					{
						localPermStart = localPermEnd = PackedStringTable.ReadString(53982);
					}

					if (hasGlobalPermColumn)
					{
						if (DatabaseTypeExtension.IsOracle(ConfigurationFileManager.NorneniaDbType))
						{
							globalPermStart = PackedStringTable.ReadString(53985);
							globalPermEnd = PackedStringTable.ReadString(54010);
						}
						else
						{
							globalPermStart = PackedStringTable.ReadString(54035);
							globalPermEnd = PackedStringTable.ReadString(54054);
						}
					}
					else
					{
						globalPermStart = globalPermEnd = PackedStringTable.ReadString(53982);
					}

					string updateSql;
					// Each case creates its triggers in insert, update, delete order. Undefined
					// and PermTable fall to default here, so this switch creates no triggers for
					// them.
					switch (requestSource)
					{
						case FulltextTrigger.FtRequestSource.ArchiveUnit:
							// The archive-unit insert trigger is created only when the previous
							// type was also ArchiveUnit. Otherwise the table gets only the update
							// and delete triggers.
							if (oldType == FulltextTrigger.FtRequestSource.ArchiveUnit)
							{
								triggerSql = BuildFulltextSql(repository, requestSource
									, true, PackedStringTable.ReadString(54073), false, foreignKeys, false);
								triggerCommand.CommandText = string.Format(FulltextTrigger.DescInsertTrigger, schema, insertTriggerName
									, PackedStringTable.ReadString(54080), tableName, 0, triggerSql, descTableName
									, keyTableDeclaration, keyColumnName, keyJoin);
								triggerCommand.ExecuteNonQuery();
							}
							// The update template takes two generated blocks. The second is built
							// with the fifth BuildFulltextSql argument set to true, and both are
							// placed next to the local permission fragments.
							triggerSql = BuildFulltextSql(repository, requestSource
								, false, PackedStringTable.ReadString(54073), false, foreignKeys, true);
							referenceSql = BuildFulltextSql(repository, requestSource
								, false, PackedStringTable.ReadString(54105), true, foreignKeys, true);
							updateSql = string.Format(FulltextTrigger.DescUpdateTrigger, schema, updateTriggerName
								, PackedStringTable.ReadString(54112), tableName
								, 1, triggerSql, referenceSql, descTableName, localPermStart
								, localPermEnd, keyTableDeclaration, keyColumnName, keyJoin);

							// The ignore-status replacement runs on the fully formatted update
							// text, so it works on the finished trigger body rather than on the
							// template.
							triggerCommand.CommandText = FulltextTrigger.ReplaceIgnoreStatus(updateSql
								, descIgnoreFlag);
							triggerCommand.ExecuteNonQuery();

							triggerSql = BuildFulltextSql(repository, requestSource
								, false, PackedStringTable.ReadString(54105), false, foreignKeys, true);
							triggerCommand.CommandText = string.Format(FulltextTrigger.DescDeleteTrigger, schema, deleteTriggerName
								, PackedStringTable.ReadString(54137), tableName, 2, triggerSql, descTableName
								, keyTableDeclaration, keyColumnName, keyJoin);
							triggerCommand.ExecuteNonQuery();
							break;
						// Link tables always get insert and delete triggers, but the update
						// trigger only when the table has the global permission column.
						case FulltextTrigger.FtRequestSource.LinkTable:
							triggerSql = BuildFulltextSql(repository, requestSource
								, true, PackedStringTable.ReadString(54073), false, foreignKeys, false);
							triggerCommand.CommandText = string.Format(FulltextTrigger.LinkInsertTrigger, schema, insertTriggerName
								, PackedStringTable.ReadString(54080), tableName, 0, triggerSql, descTableName
								, linkTableDeclaration, linkCondition, linkJoin, keyTableDeclaration, keyColumnName, keyJoin);
							triggerCommand.ExecuteNonQuery();

							if (hasGlobalPermColumn)
							{
								triggerSql = BuildFulltextSql(repository, requestSource
									, false, PackedStringTable.ReadString(54073), false, foreignKeys, true);
								referenceSql = BuildFulltextSql(repository, requestSource
									, false, PackedStringTable.ReadString(54105), true, foreignKeys, true);

								triggerCommand.CommandText = string.Format(FulltextTrigger.LinkUpdateTrigger, schema, updateTriggerName
									, PackedStringTable.ReadString(54112), tableName
									, 1, triggerSql, referenceSql, descTableName
									, linkTableDeclaration, linkCondition, linkJoin
									, globalPermStart, globalPermEnd, keyTableDeclaration, keyColumnName, keyJoin);
								triggerCommand.ExecuteNonQuery();
							}
							triggerSql = BuildFulltextSql(repository, requestSource
								, false, PackedStringTable.ReadString(54105), false, foreignKeys, true);
							triggerCommand.CommandText = string.Format(FulltextTrigger.LinkDeleteTrigger, schema, deleteTriggerName
								, PackedStringTable.ReadString(54137), tableName, 2, triggerSql, descTableName
								, linkTableDeclaration, linkCondition, linkJoin, keyTableDeclaration, keyColumnName, keyJoin);
							triggerCommand.ExecuteNonQuery();
							break;
						// Folder templates take fixed numbers where the description-table variant
						// takes descTableName. The folder update trigger gets the global
						// fragments, which here are always the defaults because Folder never
						// checks the global column.
						case FulltextTrigger.FtRequestSource.Folder:
							triggerSql = BuildFulltextSql(repository, requestSource
								, true, PackedStringTable.ReadString(54073), false, foreignKeys, false);
							triggerCommand.CommandText = string.Format(FulltextTrigger.FolderInsertTrigger, schema, insertTriggerName
								, PackedStringTable.ReadString(54080), tableName, 0, triggerSql, 8
								, linkTableDeclaration, linkCondition, linkJoin, keyTableDeclaration, keyColumnName, keyJoin);
							triggerCommand.ExecuteNonQuery();

							triggerSql = BuildFulltextSql(repository, requestSource
								, false, PackedStringTable.ReadString(54073), false, foreignKeys, true);
							referenceSql = BuildFulltextSql(repository, requestSource
								, false, PackedStringTable.ReadString(54105), true, foreignKeys, true);
							updateSql = string.Format(FulltextTrigger.FolderUpdateTrigger, schema, updateTriggerName
								, PackedStringTable.ReadString(54112), tableName
								, 1, triggerSql, 8, referenceSql
								, linkTableDeclaration, linkCondition, linkJoin
								, globalPermStart, globalPermEnd, keyTableDeclaration, keyColumnName, keyJoin);

							triggerCommand.CommandText = FulltextTrigger.ReplaceIgnoreStatus(updateSql
								, linkIgnoreFlag);
							triggerCommand.ExecuteNonQuery();

							triggerSql = BuildFulltextSql(repository, requestSource
								, false, PackedStringTable.ReadString(54105), false, foreignKeys, true);
							triggerCommand.CommandText = string.Format(FulltextTrigger.FolderDeleteTrigger, schema, deleteTriggerName
								, PackedStringTable.ReadString(54137), tableName, 2, triggerSql, 11
								, linkTableDeclaration, linkCondition, linkJoin, keyTableDeclaration, keyColumnName, keyJoin);
							triggerCommand.ExecuteNonQuery();
							break;
						default:
							break;
					}
				}

				// PermTable creates only an update trigger. It requires a security mode other than
				// LowerModule, no existing view with the table's name, and permissions or a
				// rebuild active.
				if (requestSource == FulltextTrigger.FtRequestSource.PermTable)
				{
					if (repository.SecurityMode != RepositorySecurityMode.LowerModule)
					{
						bool viewExists = connection.ViewExists(schema, tableName, null);
						if (!viewExists && (permissionsEnabled | rebuildPermissions))
						{
							if (permissionsEnabled)
							{
								if (repository.SecurityMode == RepositorySecurityMode.ArchiveUnit)
								{
									triggerSql = BuildFulltextSql(repository, requestSource
										, false, PackedStringTable.ReadString(54073), false, foreignKeys, true);
								}
							}
							// The permission rebuild text is kept in rebuildSql. Both branches
							// below build triggerSql again and append it before the command runs.
							string rebuildSql = "";
							// rebuildSql is appended after the generated full-text SQL of
							// whichever template follows. PostgreSQL swaps in its own inner and
							// where parts around the same table and column.
							if (rebuildPermissions)
							{
								string innerSql = PackedStringTable.ReadString(49716) + tableName + PackedStringTable.ReadString(54162) + mssqlColumnName;
								string whereSql = PackedStringTable.ReadString(54181) + mssqlColumnName + PackedStringTable.ReadString(54190);
								if (ConfigurationFileManager.NorneniaDbType == DatabaseType.POSTGRESQL)
								{
									innerSql = PackedStringTable.ReadString(49716) + tableName + PackedStringTable.ReadString(54342) + mssqlColumnName;
									whereSql = PackedStringTable.ReadString(54365) + mssqlColumnName + PackedStringTable.ReadString(54376);
								}

								rebuildSql = string.Format(PackedStringTable.ReadString(54469)
									, ConfigurationFileManager.NorneniaDbSchemaDot, 4, Ixvavik.Auditing.Action.Update
									, innerSql, PackedStringTable.ReadString(54721), whereSql);
							}
							// Category repositories use the folder permission template with a
							// fixed number. All others use the description permission template
							// with descTableName.
							if (repository.repositoryObjectType == RepositoryObjectType.Category)
							{
								triggerSql = BuildFulltextSql(repository, requestSource
									, false, PackedStringTable.ReadString(54073), false, foreignKeys, true) + rebuildSql;
								triggerCommand.CommandText = string.Format(FulltextTrigger.FolderPermUpdateTrigger, schema, updateTriggerName
									, PackedStringTable.ReadString(54112), tableName
									, 1, triggerSql, 7, keyTableDeclaration, keyColumnName, keyJoin);
							}
							else
							{
								triggerSql = BuildFulltextSql(repository, requestSource
									, false, PackedStringTable.ReadString(54073), false, foreignKeys, true) + rebuildSql;
								triggerCommand.CommandText = string.Format(FulltextTrigger.DescPermUpdateTrigger, schema, updateTriggerName
									, PackedStringTable.ReadString(54112), tableName
									, 1, triggerSql, descTableName, keyTableDeclaration, keyColumnName, keyJoin);
							}
							triggerCommand.ExecuteNonQuery();
						}
					}
				}
				//after operate all fulltext trigger, then enable the trigger
				FulltextTrigger.EnableFulltextTriggers(triggerCommand, schema, tableName
					, insertTriggerName, updateTriggerName, deleteTriggerName);
			}
		}

		#region DocumentCommunity

		/// <summary>
		/// Passes the call to hierarchyManager and returns its result unchanged.
		/// </summary>
		public bool PrepareHierarchyForFulltext(int hierarchyId)
		{
			return hierarchyManager.PrepareHierarchyForFulltext(hierarchyId);
		}

		/// <summary>
		/// Returns true whenever it completes, and failures surface as exceptions. If a call
		/// throws, a transaction created here is disposed in finally without Commit being reached.
		/// </summary>
		public bool CreateDocumentFulltextRequest(StringCollection eids, string uri, FtRequestActionType actionType
			, bool checkExistence, NorneniaDBConnection connection = null, IDbTransaction transaction = null)
		{
			ItemURI itemUri = new ItemURI(uri);

			NorneniaDBConnection iConnection = null;
			IDbTransaction iTransaction = null;
			try
			{
				// When no connection is passed, this method owns the connection and transaction:
				// it commits them itself and disposes both in the finally block. A caller that
				// passes a transaction keeps ownership of it and must commit.
				if (connection == null)
				{
					iConnection = ConfigurationFileManager.NorneniaDbConnection;
				}
				else
				{
					iConnection = connection;
				}
				// A connection passed without a transaction gets a new transaction here that is
				// committed and disposed by this method.
				if (transaction == null)
				{
					iTransaction = iConnection.BeginTransaction();
				}
				else
				{
					iTransaction = transaction;
				}
				// All calls go through one stored-procedure command. The parameters are set once,
				// and only the element id parameter changes between executions.
				using (NorneniaDBCommand command = iConnection.CreateCommand(iTransaction))
				{
					command.CommandType = CommandType.StoredProcedure;
					command.CommandText = ConfigurationFileManager.NorneniaDbSchemaDot + Resources.msg_tpb_24388;
					string parameterURI = command.AddParameterIn(Resources.msg_tpb_24389, DbType.AnsiString, uri);
					command.AddParameterIn(Resources.msg_tpb_24390, DbType.AnsiString, null);
					string parameterHierarchyID = command.AddParameterIn(Resources.msg_tpb_24391, DbType.Int32, itemUri.HierarchyID);
					// The action type is cast to short but sent as an Int32 parameter.
					string parameterActionType = command.AddParameterIn(Resources.msg_tpb_24392, DbType.Int32, (short)actionType);
					string parameterCheckExistence = command.AddParameterIn(Resources.msg_tpb_24393, DbType.Boolean, checkExistence);
					// The hierarchy id and level count both come from the parsed ItemURI, so a
					// malformed uri fails before any database call.
					string parameterPathLevelCount = command.AddParameterIn(Resources.msg_tpb_24394, DbType.Int32, itemUri.GetLevelCount());
					// Each element id reuses the command. For example, eids {"a", "b"} give two
					// executions that differ only in the id parameter. A null or empty collection
					// gives a single execution with the id left null.
					if (eids != null && eids.Count > 0)
					{
						foreach (string eidstr in eids)
						{
							command.SetParamValue(Resources.msg_tpb_24390, eidstr);
							command.ExecuteNonQuery();
						}
					}
					else
					{
						int pc = command.ExecuteNonQuery();
					}

					if (transaction == null)
					{
						iTransaction.Commit();
					}
				}
			}
			finally
			{
				// The transaction is disposed before the connection, and only when this method
				// created it. A caller's transaction and connection are left open.
				if (transaction == null && iTransaction != null)
				{
					iTransaction.Dispose();
					iTransaction = null;
				}
				if (connection == null)
				{

					if (iConnection != null)
					{
						iConnection.Dispose();
						iConnection = null;
					}
				}
			}
			return true;
		}

		#endregion DocumentCommunity
	}
}
