/*
 * Imports repository definitions into the AmsRepository and AmsRepositoryField tables inside a
 * transaction the caller supplies, and builds or alters the physical tables they describe.
 * ImportRepositoryItem finds an entry by InternalID, then by name and tenant, and either runs
 * create-table DDL and inserts a new entry, or updates the existing one, creates its permission
 * table and aligns its columns through SynchronizeTableFields. SynchronizeTableFields compares the
 * live table with the expected structure and runs add or modify column DDL. It records each
 * command, plus inverse rollback DDL on Oracle, on the component being imported. The remaining
 * methods upsert field rows, copy lookup table rows and read a component id.
 */
using Nornenia.API.Loader;
using Nornenia.DB;
using Nornenia.DB; using static Nornenia.DB.DBAccess;
using HierarchyCommon;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Security.Cryptography;
using System.Xml.Xsl;
using static HierarchyCommon.Repository;
using log4net;

namespace RepositoryDB
{
    public partial class DataAccess : IRepositoryDataAccess2
    {
        /// <summary>
        /// Every query here prepends schema directly to the table name, as in "{0}AmsRepository",
        /// so schema must carry its own separator or be empty. The caller owns the transaction, and
        /// any exception thrown here leaves rollback to that caller. The DDL and rollback flags set
        /// on rep record what was changed along the way.
        /// </summary>
        public void ImportRepositoryItem(DBConnectionLogger con, IDbTransaction trans, string schema, Repository rep, LoaderImportArguments loaderImportArguments)
        {
            int repositoryId = 0;
            using (NorneniaDBCommand commandemp = con.CreateCommand(trans))
            {
                // AddParameterIn returns the placeholder text that is spliced into the SQL, so the
                // value itself is bound as a parameter.
                commandemp.CommandText = string.Format("SELECT RepositoryID FROM {0}AmsRepository WHERE InternalID = {1}", schema, commandemp.AddParameterIn("InternalID", DbType.AnsiString, rep.InternalID, 100));
                // ExecuteScalar yields null when no row matches, which leaves repositoryId at 0
                // and sends control to the create-or-reuse branch below.
                object result = commandemp.ExecuteScalar();
                if (result != null)
                    repositoryId = Convert.ToInt32(result);
            }

            // A value of 0 means no entry carries this InternalID. A second lookup by name and
            // tenant then decides whether to create a new entry or reuse one.
            if (repositoryId == 0)
            {
                int id = 0;
                var type = RepositoryObjectType.None;
                using (var com = con.CreateCommand(trans))
                {
                    // This lookup by RepositoryName and TenantId catches an entry that was
                    // registered under a different InternalID.
                    com.CommandText = string.Format("SELECT RepositoryID, RepositoryType FROM {0}AmsRepository WHERE RepositoryName = {1} AND TenantId = {2}",
                        schema, com.AddParameterIn("RepositoryName", DbType.String, rep.repositoryName), com.AddParameterIn("TenantId", DbType.Int32, rep.tenantId));
                    using (var dr = com.ExecuteReader())
                    {
                        // Only the first row is read. If no row matches, id stays 0 and type stays
                        // None.
                        while (dr.Read())
                        {
                            id = ConvertValue<int>(dr, 0);
                            // The stored RepositoryType text is mapped back to the enum so it can
                            // be compared with NorneniaRowUnit below.
                            type = GetRepositoryObjTypeFromString(GetValue<string>(dr, 1));
                            break;
                        }
                    }
                }

                if (id == 0)
                {
                    // DDL is generated only for MSSQL or Oracle. On any other database type,
                    // tableDDL and rollbackDDL keep whatever values rep already held.
                    if (rep.RepTableStructure != null)
                    {
                        if (con.TypeOfDb == DatabaseType.MSSQL)
                        {
                            rep.tableDDL = rep.RepTableStructure.GetSqlCreateTableDDLCommand();
                            rep.rollbackDDL = rep.RepTableStructure.GetSqlDropTableDDLCommand();
                        }
                        else if (con.IsOracle)
                        {
                            rep.tableDDL = rep.RepTableStructure.GetOraCreateTableDDLCommand();
                            rep.rollbackDDL = rep.RepTableStructure.GetOraDropTableDDLCommand();
                        }
                    }
                    else
                    {
                        rep.tableDDL = "";
                        rep.rollbackDDL = "";
                    }

                    int result = 0;
                    // The physical table is created only when there is DDL and the repository is
                    // not a view. A result of 1 marks rollbackDDL, the drop-table command, for
                    // execution.
                    if (rep.tableDDL != "")
                    {
                        if (!rep.IsView)
                        {
                            result = RunRepositoryDDL(con, trans, schema, rep.tableName, rep.owner, rep.tableDDL);
                            if (result == 1)
                                rep.executeRollbackDDL = true;
                        }
                    }

                    // The catalog row is inserted whatever RunRepositoryDDL returned, including
                    // when no DDL was run at all.
                    repositoryId = InsertRepository(con, trans, schema, rep, loaderImportArguments);
                }
                else
                {
                    // A name and tenant match with no InternalID match is reused only when the
                    // existing entry is a NorneniaRowUnit; any other type aborts the import, and the
                    // exception propagates to the caller, who owns the transaction.
                    if (type == RepositoryObjectType.NorneniaRowUnit)
                    {
                        rep.repositoryID = id;
                        repositoryId = id;
                    }
                    else
                    {
                        throw new Exception(string.Format("There is a repository with the same name ({0}) but with different type!", rep.repositoryName));
                    }
                }

            }
            else
            {
                // The known ID is written back to rep before the consistency check and
                // UpdateRepository, which work on this same object.
                rep.repositoryID = repositoryId;
                // The name and tenant are put in the parameter map, and the SELECT text carries no
                // WHERE, so any narrowing of the rows depends on how
                // NorneniaDBCommandBuilder.SelectCommand applies the map; only the first row read is
                // used.
                string query1 = string.Format("SELECT r.RepositoryID, r.InternalId, r.RepositoryType FROM {0}AmsRepository r", schema);
                var con1Params = new Dictionary<string, object>();
                con1Params.Add("RepositoryName", rep.repositoryName);
                con1Params.Add("TenantId", rep.tenantId);
                int repIdDb = 0;
                string repInternalIdDb = "";
                RepositoryObjectType repTypeDb = RepositoryObjectType.None;
                using (var com1 = NorneniaDBCommandBuilder.SelectCommand(con, trans, query1, con1Params))
                {
                    using (var dr = com1.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            repIdDb = dr.IsDBNull(dr.GetOrdinal("RepositoryID")) ? 0 : Convert.ToInt32(dr["RepositoryID"]);
                            repTypeDb = GetRepositoryObjTypeFromString(dr.IsDBNull(dr.GetOrdinal("RepositoryType")) ? "" : Convert.ToString(dr["RepositoryType"]));
                            repInternalIdDb = dr.IsDBNull(dr.GetOrdinal("InternalID")) ? "" : Convert.ToString(dr["InternalID"]);
                            break;
                        }
                    }
                }

                // A repIdDb of 0 means the reader returned no row, so there is nothing to compare
                // against.
                if (repIdDb != 0)
                {
                    // An InternalID mismatch is tolerated for NorneniaRowUnit entries only, which
                    // matches the new-entry path where a same-name NorneniaRowUnit is reused instead of
                    // rejected.
                    if (rep.InternalID != repInternalIdDb && repTypeDb != RepositoryObjectType.NorneniaRowUnit)
                        throw new Exception(string.Format("There is a repository with the same name ({0}) but with different InternalID!", rep.repositoryName));
                }

                int id = UpdateRepository(con, trans, schema, rep, loaderImportArguments);

                // Permission tables are built only for secured repositories, and never for
                // NorneniaRowUnit entries.
                if (rep.SecurityMode != RepositorySecurityMode.NoSecurity && rep.repositoryObjectType != RepositoryObjectType.NorneniaRowUnit)
                {
                    string permTableName = string.Empty;
                    string permIndexName = string.Empty;
                    string permStructFuncName = string.Empty;
                    string permStructFullFuncName = string.Empty;
                    string repTableName = string.Empty;

                    // TableBased and BulkDocument repositories secure their data table, while
                    // Unmanaged, Document and None use the description table. Any other type
                    // leaves repTableName empty.
                    switch (rep.repositoryObjectType)
                    {
                        case RepositoryObjectType.TableBased:
                        case RepositoryObjectType.BulkDocument:
                            repTableName = rep.tableName;
                            break;

                        case RepositoryObjectType.Unmanaged:
                        case RepositoryObjectType.Document:
                        case RepositoryObjectType.None:
                            repTableName = rep.descTableName;
                            break;
                    }

                    // The first primary key column keys the permission table, so rep.PrimaryKeys
                    // must hold at least one entry here, or indexing throws.
                    int result = CreateRulePermTable(con, trans, schema, rep.owner, repTableName,
                        rep.repositoryObjectType.ToString(), rep.PrimaryKeys[0].ColumnName, rep.IsView, rep.classificationHierarchyID, rep.ComponentID, rep.SecurityMode,
                        rep.permissionTableName, ref permTableName, ref permIndexName, ref permStructFuncName,
                        ref permStructFullFuncName);
                }

                // Only TableBased repositories whose table already exists get their columns
                // aligned. A table named DOCUMENTS, matched case-insensitively, is skipped.
                // rep.owner is passed as the schema, so the DDL placeholders resolve to the owner.
                if (rep.repositoryObjectType == RepositoryObjectType.TableBased)
                {
                    if (con.TableExists(rep.fullTableName, trans))
                    {
                        if (rep.tableName.ToUpper() != "DOCUMENTS")
                            SynchronizeTableFields(con, trans, rep.owner, rep, rep.RepTableStructure);
                    }
                }
            }
        }

        /// <summary>
        /// If the permission table exists under rep.owner, its columns are aligned with
        /// PermTableStruct. Otherwise the create DDL is generated with owner filled into its {0}
        /// placeholder and run. On a database that is neither MSSQL nor Oracle, commandText stays
        /// empty.
        /// </summary>
        public void CreateOrAlterPreprocessedTable(DBConnectionLogger con, IDbTransaction trans, string schema, Repository rep)
        {
            if (con.TableExists(rep.owner + '.' + rep.permissionTableName, trans))
            {
                SynchronizeTableFields(con, trans, rep.owner, rep, rep.PreprocessedPermStructure.PermTableStruct);
            }
            else
            {
                string commandText = string.Empty;
                if (con.IsMSSQL)
                {
                    commandText = string.Format(rep.PreprocessedPermStructure.PermTableStruct.GetSqlCreateTableDDLCommand(), rep.owner);
                }
                else if (con.IsOracle)
                {
                    commandText = string.Format(rep.PreprocessedPermStructure.PermTableStruct.GetOraCreateTableDDLCommand(true), rep.owner);
                }

                int result = RunRepositoryDDL(con, trans, schema, rep.permissionTableName, rep.owner, commandText);
            }
        }

        /// <summary>
        /// ts must be non-null. component must be a NorneniaArchiveUnitComponent or a Repository,
        /// or tsFromDB stays null and the log call below fails. Archive units read the live
        /// structure from schema, repositories from their owner. Every DDL text is formatted with
        /// schema, so for repositories the caller passes the owner.
        /// </summary>
        public void SynchronizeTableFields(DBConnectionLogger con, IDbTransaction trans, string schema, IComponent component, TableStructure ts, string auInfoTableName = null)
        {
            TableStructure tsFromDB = null;
            Repository repTable = null;
            NorneniaArchiveUnitComponent archiveUnitComp = null;
            if (ts == null)
                throw new ArgumentException("TableStructure ts cannot be null!");

            if (component is NorneniaArchiveUnitComponent)
            {
                archiveUnitComp = (NorneniaArchiveUnitComponent)component;
                tsFromDB = GetTableStructure(con, trans, schema, ts.Name);
            }
            else if (component is Repository)
            {
                repTable = (Repository)component;
                tsFromDB = GetTableStructure(con, trans, repTable.owner, ts.Name);
            }

            logger.InfoFormat("Synchronizing structure of table {0}", tsFromDB.Name);

            // Only the Added and Missing statuses lead to DDL. The switch ignores any other
            // comparison status.
            List<ColumnStructure> differingColumns = tsFromDB.GetDifferingColumns(ts);
            foreach (var column in differingColumns)
            {
                string ddlCommand = string.Empty;
                switch (column.ComparisonStatus)
                {
                    // Added leads to a modify-column command, not an add-column one. tableColumn
                    // holds the column's current definition from the database, or null if none
                    // matches by name.
                    case ColumnComparisonStatus.Added:
                        {
                            logger.InfoFormat("Column {0} needs to be updated.", column.Name);
                            int result = 0;

                            //we must look for an existing column of the same name (with different properties) in the table, so we can generate the Undo statement
                            ColumnStructure tableColumn = tsFromDB.Columns.FirstOrDefault(x => x.Name.ToUpper() == column.Name.ToUpper());
                            if (con.TypeOfDb == DatabaseType.MSSQL)
                            {
                                // The MSSQL modify command takes only the target definition, while
                                // the Oracle one also takes the current column so it can form its
                                // statement.
                                ddlCommand = ts.GetSqlModifyColumnDDLCommand(column); ;
                            }
                            else
                            {
                                ddlCommand = ts.GetOraModifyColumnDDLCommand(column, tableColumn);
                            }
                            // The command is recorded with its {0} placeholder still unformatted.
                            // Only the executed copy below has schema substituted.
                            if (component is NorneniaArchiveUnitComponent)
                            {
                                archiveUnitComp.AUDDLCommands.Add(ddlCommand);
                            }
                            else if (component is Repository)
                            {
                                repTable.TableDDLCommands.Add(ddlCommand);
                            }

                            result = ExecuteDDLCommand(con, trans, string.Format(ddlCommand, schema));

                            // Undo DDL is recorded only on Oracle, only after the command returns
                            // 1, and only when a current column definition was found. The
                            // arguments are swapped, so the undo modifies the column from the new
                            // definition back to the old.
                            if (result == 1 && con.IsOracle)
                            {
                                if (tableColumn != null)
                                {
                                    if (component is NorneniaArchiveUnitComponent)
                                    {
                                        archiveUnitComp.AURollbackDDLCommands.Add(string.Format(tsFromDB.GetOraModifyColumnDDLCommand(tableColumn, column), schema));
                                        archiveUnitComp.ExecuteRollbackDDL = true;
                                    }
                                    else if (component is Repository)
                                    {
                                        repTable.TableRollbackDDLCommands.Add(string.Format(tsFromDB.GetOraModifyColumnDDLCommand(tableColumn, column), schema));
                                        repTable.ExecuteTableRollbackDDL = true;
                                    }
                                }
                            }

                            break;
                        }
                    // Missing means the column is absent from the live table and is created with
                    // an add-column command.
                    case ColumnComparisonStatus.Missing:
                        {
                            logger.InfoFormat("Column {0} is missing and will be added to the table.", column.Name);
                            int result = 0;

                            if (con.TypeOfDb == DatabaseType.MSSQL)
                            {
                                ddlCommand = ts.GetSqlCreateColumnDDLCommand(column);
                            }
                            else
                            {
                                ddlCommand = ts.GetOraCreateColumnDDLCommand(column);
                            }

                            if (component is NorneniaArchiveUnitComponent)
                            {
                                archiveUnitComp.AUDDLCommands.Add(ddlCommand);
                            }
                            else if (component is Repository)
                            {
                                repTable.TableDDLCommands.Add(ddlCommand);
                            }

                            result = ExecuteDDLCommand(con, trans, string.Format(ddlCommand, schema));

                            if (result == 1)
                            {
                                if (component is NorneniaArchiveUnitComponent)
                                {
                                    // For archive units whose table name ends in _STATS or _LS,
                                    // matched case-insensitively, a successful add also inserts an
                                    // entry for the new column into auInfoTableName. Callers of
                                    // such tables must therefore pass auInfoTableName.
                                    if (tsFromDB.Name.ToUpper().EndsWith("_STATS") || tsFromDB.Name.ToUpper().EndsWith("_LS"))
                                    {
                                        InsertEntryIfMissing(con, trans, auInfoTableName, column.Name);
                                    }
                                }

                                // On Oracle a drop-column command is recorded as the undo for the
                                // column just added.
                                if (con.IsOracle)
                                {
                                    if (component is NorneniaArchiveUnitComponent)
                                    {
                                        archiveUnitComp.AURollbackDDLCommands.Add(string.Format(ts.GetOraDropColumnDDLCommand(column), schema));
                                        archiveUnitComp.ExecuteRollbackDDL = true;
                                    }
                                    else if (component is Repository)
                                    {
                                        repTable.TableRollbackDDLCommands.Add(string.Format(ts.GetOraDropColumnDDLCommand(column), schema));
                                        repTable.ExecuteTableRollbackDDL = true;
                                    }
                                }
                            }


                            break;
                        }
                }
            }
        }

        /// <summary>
        /// AclID is written only when it is positive; otherwise the column is left out of the
        /// INSERT. ArchivingEnabled is 1 for loader calls and null for the rest. The auto-key
        /// parameter returns the generated RepositoryFieldID, which is copied back into repField.
        /// The method returns the count from Execute.
        /// </summary>
        public int InsertRepositoryField(DBConnectionLogger con, IDbTransaction trans, string schema, RepositoryField repField, bool calledFromNorneniaLoader)
        {
            var repFieldDb = new Dictionary<string, object>();
            repFieldDb.Add("RepositoryID", repField.RepositoryID);
            repFieldDb.Add("ColumnName", repField.ColumnName);
            repFieldDb.Add("IsPrimaryKey", repField.IsPrimaryKey);
            repFieldDb.Add("Tokenize", repField.Tokenize);
            repFieldDb.Add("ExcludeFromFT", repField.ExcludeFromFT);
            if (repField.AclID > 0)
                repFieldDb.Add("AclID", repField.AclID);
            if (calledFromNorneniaLoader) repFieldDb.Add("ArchivingEnabled", 1);
            else repFieldDb.Add("ArchivingEnabled", null);

            repFieldDb.Add("ComponentID", repField.ComponentID);

            using (var insertCommand = con.CreateInsertLogger(trans, string.Format("INSERT INTO {0}AmsRepositoryField", schema), repFieldDb))
            {
                insertCommand.SetAutoKeyParameter("RepositoryFieldID", DbType.Int32, 10);
                int result = insertCommand.Execute();
                repField.RepositoryFieldID = ConvertValue<int>(insertCommand.AutoKeyValue, 0);

                return result;
            }
        }

        /// <summary>
        /// Updates the row by RepositoryFieldID without touching RepositoryID or ColumnName.
        /// ArchivingEnabled is always set to 1. When AclID is 0 or less it is left out, so the
        /// stored AclID is kept.
        /// </summary>
        private int UpdateRepositoryField2(DBConnectionLogger con, IDbTransaction trans, string schema, RepositoryField repField)
        {
            var repFieldDb = new Dictionary<string, object>();

            repFieldDb.Add("IsPrimaryKey", repField.IsPrimaryKey);
            repFieldDb.Add("Tokenize", repField.Tokenize);
            repFieldDb.Add("ExcludeFromFT", repField.ExcludeFromFT);
            repFieldDb.Add("ComponentID", repField.ComponentID);
            if (repField.AclID > 0)
                repFieldDb.Add("AclID", repField.AclID);
            repFieldDb.Add("ArchivingEnabled", 1);
            var conditions = new Dictionary<string, object>();
            conditions.Add("RepositoryFieldID", repField.RepositoryFieldID);
            using (DBCommandBuilderLogger.Update update = con.CreateUpdateLogger(trans, string.Format("UPDATE {0}AmsRepositoryField", schema), repFieldDb, conditions))
            {
                return update.Execute();
            }
        }

        /// <summary>
        /// Upserts a field keyed by the pair of RepositoryID and ColumnName, which is passed as the
        /// condition map of SelectCommand. With no match the field is inserted as a loader call,
        /// with ArchivingEnabled 1. Otherwise the found ID is copied to repField and the row is
        /// updated.
        /// </summary>
        public void ImportRepositoryField(DBConnectionLogger con, IDbTransaction trans, string schema, RepositoryField repField)
        {
            string query = string.Format("SELECT RepositoryFIeldID FROM {0}AmsRepositoryField", schema);
            var conditions = new Dictionary<string, object>();
            conditions.Add("RepositoryID", repField.RepositoryID);
            conditions.Add("ColumnName", repField.ColumnName);
            int repositoryFieldId = 0;
            using (var com = NorneniaDBCommandBuilder.SelectCommand(con, trans, query, conditions))
            {
                object result = com.ExecuteScalar();
                if (result != null)
                    repositoryFieldId = Convert.ToInt32(result);
            }

            if (repositoryFieldId == 0)
            {
                InsertRepositoryField(con, trans, schema, repField, true);
            }
            else
            {
                repField.RepositoryFieldID = repositoryFieldId;

                int result = UpdateRepositoryField2(con, trans, schema, repField);
            }
        }

        /// <summary>
        /// Deletes every field row of the component in one statement. ComponentID is bound as an
        /// AnsiString parameter of size 30.
        /// </summary>
        public void RemoveOldRepositoryFields(DBConnectionLogger con, IDbTransaction trans, string schema, string componentID)
        {
            using (DBCommandLogger command = con.CreateCommandLogger(trans))
            {
                command.CommandText = string.Format("DELETE FROM {0}AmsRepositoryField WHERE ComponentID = {1}", schema, command.AddParameterIn("ComponentID", DbType.AnsiString, componentID, 30));
                int result = command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Rows are copied only into an empty table. A count of 3 skips the import, and so does -1,
        /// which GetLookUpTableContentCount returns when the count comes back null or DBNull.
        /// </summary>
        public void ImportLookUpTableContents(DBConnectionLogger con, IDbTransaction trans, string schema, LookUpContents lookUpContents)
        {
            int contentsExists = GetLookUpTableContentCount(con, trans, schema, lookUpContents.TableName);
            if (contentsExists == 0)
            {
                foreach (LookUpContent lookUpContent in lookUpContents.Contents)
                {
                    ImportLookUpTableContent(con, trans, schema, lookUpContent);
                }
            }
        }

        /// <summary>
        /// Starts at -1 so that a null or DBNull result stays distinguishable from a real count of
        /// 0.
        /// </summary>
        public int GetLookUpTableContentCount(NorneniaDBConnection con, IDbTransaction trans, string schema, string tableName)
        {
            string query = string.Format("SELECT COUNT(*) FROM {0}{1}", schema, tableName);
            int count = -1;
            using (var com = NorneniaDBCommandBuilder.SelectCommand(con, trans, query, null))
            {
                object result = com.ExecuteScalar();
                if ((result != null) && (result != DBNull.Value))
                    count = Convert.ToInt32(result);
            }
            return count;
        }

        /// <summary>
        /// Pairs Columns[i] with Values[i], so Values needs at least as many entries as Columns. A
        /// duplicate column name makes Dictionary.Add throw. With no columns, nothing is inserted.
        /// </summary>
        public void ImportLookUpTableContent(DBConnectionLogger con, IDbTransaction trans, string schema, LookUpContent lc)
        {
            var values = new Dictionary<string, object>();
            for (int i = 0; i < lc.Columns.Count; i++)
            {
                values.Add(lc.Columns[i], lc.Values[i]);
            }
            if (values.Count > 0)
            {
                using (var insert = con.CreateInsertLogger(trans, string.Format("INSERT INTO {0}{1}", schema, lc.TableName), values))
                {
                    int result = insert.Execute();
                }
            }
        }

        /// <summary>
        /// Reads every row of rep.tableName into one LookUpContent per row, with column names in
        /// reader order and DBNull turned into null. This is the same column and value shape that
        /// ImportLookUpTableContent turns back into an INSERT. The header fields are set even when
        /// the table has no rows.
        /// </summary>
        public LookUpContents GetLookUpTableContentList(NorneniaDBConnection con, IDbTransaction trans, string schema, Repository rep)
        {
            LookUpContents luContents = new LookUpContents();
            string query = string.Format("SELECT * FROM {0}{1}", schema, rep.tableName);
            using (var com = NorneniaDBCommandBuilder.SelectCommand(con, trans, query, null))
            {
                using (var dr = com.ExecuteReader())
                {
                    luContents.RepositoryID = rep.ID;
                    luContents.TableName = rep.tableName;
                    luContents.InternalID = rep.InternalID;
                    luContents.ComponentID = rep.ComponentID;
                    while (dr.Read())
                    {
                        LookUpContent lc = new LookUpContent();
                        lc.RepositoryID = rep.ID;
                        lc.TableName = rep.tableName;
                        lc.InternalID = rep.InternalID;
                        lc.ComponentID = rep.ComponentID;

                        for (int i = 0; i < dr.FieldCount; i++)
                        {
                            lc.Columns.Add(dr.GetName(i));
                            lc.Values.Add(!dr.IsDBNull(i) ? dr.GetValue(i) : null);
                        }

                        luContents.Contents.Add(lc);
                    }
                }
            }
            return luContents;
        }

        /// <summary>
        /// Uses the instance _connection and _schema rather than a caller transaction, and closes
        /// the connection in finally. Any exception is logged and turns into an empty string. That
        /// includes the case where no row matches, since ExecuteScalar then returns null and
        /// ToString throws.
        /// </summary>
        public string GetComponentIdByRepositoryId(int repositoryId)
        {
            try
            {
                string ret = "";
                _connection.Open();

                // repositoryId is an int, so it is formatted straight into the SQL as a numeric
                // literal.
                string sql = string.Format("SELECT ComponentID FROM {0}AmsRepository WHERE RepositoryID = {1}", _schema, repositoryId);

                using (NorneniaDBCommand com = _connection.CreateCommand(null, sql))
                {
                    ret = com.ExecuteScalar().ToString();
                }
                return ret;
            }
            catch (Exception ex)
            {
                logger.ErrorFormat("GetComponentIdByRepositoryId: Repository with ID = {0}, exception: {1}", repositoryId, ex);
                return "";
            }
            finally
            {
                _connection.Close();
            }
        }
    }
}
