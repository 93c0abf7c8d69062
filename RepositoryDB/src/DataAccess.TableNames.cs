/*
 * Reads tenant repository entries and schema object name lists from the database, and creates new
 * repository items. The name-list methods share one connection field. Each one sets the schema on
 * a prepared command, opens the connection, and collects names either from reader rows or from a
 * comma-separated output parameter, then closes the connection in finally. On any error they log
 * and return null. GetRepositoryDS fills a typed dataset and rewrites every REP_NAME with a
 * caption for the current UI language. CreateRepositoryItem validates its input, resolves the
 * archive's document table and view, and then runs its database steps in one transaction that is
 * committed only when no step throws.
 */
using System;
using System.Collections.Specialized;
using System.Data;

using log4net;

using Nornenia.API;
using Nornenia.DB; using static Nornenia.DB.DBAccess;

namespace RepositoryDB
{
    public partial class DataAccess : IRepositoryDataAccess2
    {
        /// <summary>
        /// Loads the repository rows for one tenant into a new DSRepository. Any failure is logged
        /// and yields null instead of an exception, so callers must check for null.
        /// </summary>
        public DSRepository GetRepositoryDS(int tenantId)
        {
            try
            {
                var dsRep = new DSRepository();
                _getRepEntriesDA.SelectCommand.SetParamValue("TENANT_ID", tenantId);
                _getRepEntriesDA.Fill(dsRep, "NORNENIA_REPOSITORY");

                //Lokalisierung für System-Repository-Einträge
                int tmp_REP_TYPE = 0;
                string tmp_REP_NAME = String.Empty;
                foreach (DataRow dataRow in dsRep.NORNENIA_REPOSITORY.Rows)
                {
                    // A DBNull type becomes 0 and a DBNull name becomes "", so GetCaption always
                    // receives non-null values.
                    tmp_REP_TYPE = dataRow["REP_TYPE"] != DBNull.Value ? Convert.ToInt32(dataRow["REP_TYPE"]) : 0;
                    tmp_REP_NAME = dataRow["REP_NAME"] != DBNull.Value ? Convert.ToString(dataRow["REP_NAME"]) : "";
                    // The name is passed by ref, and whatever GetCaption leaves in it is written
                    // back into the row. The caption is chosen by the two-letter language of the
                    // calling thread's UI culture, so the same data can come back with different
                    // names on different threads.
                    LocalizationUtility.GetCaption(System.Threading.Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName, tmp_REP_TYPE, ref tmp_REP_NAME);
                    dataRow["REP_NAME"] = tmp_REP_NAME;
                }

                return dsRep;
            }
            catch (Exception ex)
            {
                _exception.ErrorMessage("Fehler beim Lesen der Repositories in GetRepositoryDS!", ex);
                return null;
            }
        }

        public StringCollection GetUserTableNames(string schema)
        {
            try
            {
                // A missing schema throws inside the try, so it is logged and returned as null,
                // just like a database failure.
                if (schema == null || schema == "") throw new ApplicationException("No schema");
                _getUserTables.SetParamValue("SCHEMAOWNER", schema);
                _connection.Open();

                StringCollection tableNames = new StringCollection();

                // CloseConnection closes the shared connection when the reader is disposed. The
                // finally block still covers the paths where the reader was never created, such as
                // Open or ExecuteReader failing.
                using (var dr = _getUserTables.ExecuteReader(CommandBehavior.CloseConnection))
                {
                    var ordinal = dr.GetOrdinal("TABLE_NAME");
                    while (dr.Read())
                    {
                        // A NULL TABLE_NAME becomes "", so the collection can contain empty
                        // strings.
                        var tablename = dr.ConvertValue<string>(ordinal, "");
                        tableNames.Add(tablename);
                    }
                }
                // A schema without tables yields an empty collection, not null.
                return tableNames;
            }
            catch (Exception ex)
            {
                _exception.ErrorMessage("Fehler beim Lesen der TableNames in GetUserTableNames!", ex);
                return null;
            }
            finally
            {
                _connection.Close();
            }
        }

        public StringCollection GetUserViewNames(string schema)
        {
            try
            {
                // Same validation and reader pattern as GetUserTableNames, reading the VIEW_NAME
                // column instead.
                if (schema == null || schema == "") throw new ApplicationException("No schema");
                _getUserViews.SetParamValue("SCHEMAOWNER", schema);
                _connection.Open();

                StringCollection viewNames = new StringCollection();

                using (var dr = _getUserViews.ExecuteReader(CommandBehavior.CloseConnection))
                {
                    var ordinal = dr.GetOrdinal("VIEW_NAME");
                    while (dr.Read())
                    {
                        var viewname = dr.ConvertValue<string>(ordinal, "");
                        viewNames.Add(viewname);
                    }
                }
                // As with tables, no rows gives an empty collection.
                return viewNames;
            }
            catch (Exception ex)
            {
                _exception.ErrorMessage("Fehler beim Lesen der ViewNames in GetUserViewNames!", ex);
                return null;
            }
            finally
            {
                _connection.Close();
            }
        }


        public StringCollection GetLinkTableNames(string schema)
        {
            try
            {
                if (schema == null || schema == "") throw new ApplicationException("No schema");
                _getLinkTables.SetParamValue("SCHEMAOWNER", schema);
                _connection.Open();

                StringCollection tableNames = new StringCollection();

                using (var dr = _getLinkTables.ExecuteReader(CommandBehavior.CloseConnection))
                {
                    var ordinal = dr.GetOrdinal("TABLE_NAME");
                    while (dr.Read())
                    {
                        var tablename = dr.ConvertValue<string>(ordinal, "");
                        tableNames.Add(tablename);
                    }
                }

                // Unlike the user table and view lookups, zero rows returns null. Callers
                // therefore cannot tell "no link tables" apart from a logged failure.
                return tableNames.Count == 0 ? null : tableNames;
            }
            catch (Exception ex)
            {
                _exception.ErrorMessage("Fehler beim Lesen der Link-TableNames in GetLinkTableNames!", ex);
                return null;
            }
            finally
            {
                _connection.Close();
            }
        }

        public StringCollection GetCustPermTableNames(string schema)
        {
            try
            {
                if (schema == null || schema == "") throw new ApplicationException("No schema");
                _getCustPermTables.SetParamValue("SCHEMANAME", schema);
                // The command object is a field reused across calls. Resetting TABLE_NAMES to
                // DBNull before executing makes the value read afterwards come from this
                // execution.
                _getCustPermTables.SetParamValue("TABLE_NAMES", DBNull.Value);
                _connection.Open();

                var retVal = _getCustPermTables.ExecuteNonQuery();
                // The procedure returns the names as one delimited string in the TABLE_NAMES
                // parameter rather than as rows.
                object value = _getCustPermTables.GetParameterValueEx("TABLE_NAMES");
                StringCollection tableNames = null;

                if (value != null && value != DBNull.Value)
                {
                    // Splitting uses a plain comma with no trimming. For example, "A,B" gives
                    // {"A","B"}, "A, B" keeps " B" with its leading space, and a trailing comma
                    // adds a final "" entry.
                    string[] items = value.ToString().Split(',');
                    tableNames = new StringCollection();
                    foreach (var itm in items)
                        tableNames.Add(itm);
                }
                // Stays null when the procedure left TABLE_NAMES NULL, so "none" and "error" both
                // reach the caller as null.
                return tableNames;
            }
            catch (Exception ex)
            {
                _exception.ErrorMessage("Fehler beim Lesen der CustPerm-TableNames in GetCustPermTableNames!", ex);
                return null;
            }
            finally
            {
                _connection.Close();
            }
        }

        public StringCollection GetLookupTableNames(string schema)
        {
            try
            {
                if (schema == null || schema == "") throw new ApplicationException("No schema");
                // Same output-parameter pattern as GetCustPermTableNames, using the lookup-tables
                // procedure.
                _getLookupTables.SetParamValue("SCHEMANAME", schema);
                _getLookupTables.SetParamValue("TABLE_NAMES", DBNull.Value);
                _connection.Open();

                var retVal = _getLookupTables.ExecuteNonQuery();
                object value = _getLookupTables.GetParameterValueEx("TABLE_NAMES");
                StringCollection tableNames = null;

                if (value != null && value != DBNull.Value)
                {
                    // Same comma split without trimming as in GetCustPermTableNames.
                    string[] items = value.ToString().Split(',');
                    tableNames = new StringCollection();
                    foreach (var itm in items)
                        tableNames.Add(itm);
                }
                return tableNames;
            }
            catch (Exception ex)
            {
                _exception.ErrorMessage("Fehler beim Lesen der Lookup-TableNames in GetLookupTableNames!", ex);
                return null;
            }
            finally
            {
                _connection.Close();
            }
        }

        public StringCollection GetSchemaMappingTableNames(string schema)
        {
            try
            {
                if (schema == null || schema == "") throw new ApplicationException("No schema");
                // Same output-parameter pattern, using the schema-mapping procedure.
                _getSchemaMappingTables.SetParamValue("SCHEMANAME", schema);
                _getSchemaMappingTables.SetParamValue("TABLE_NAMES", DBNull.Value);
                _connection.Open();

                var retVal = _getSchemaMappingTables.ExecuteNonQuery();
                object value = _getSchemaMappingTables.GetParameterValueEx("TABLE_NAMES");
                StringCollection tableNames = null;

                if (value != null && value != DBNull.Value)
                {
                    // Same comma split without trimming as in GetCustPermTableNames.
                    string[] items = value.ToString().Split(',');
                    tableNames = new StringCollection();
                    foreach (var itm in items)
                        tableNames.Add(itm);
                }
                return tableNames;
            }
            catch (Exception ex)
            {
                _exception.ErrorMessage("Fehler beim Lesen der SchemaMapping-TableNames in GetSchemaMappingTableNames!", ex);
                return null;
            }
            finally
            {
                _connection.Close();
            }
        }

        public StringCollection GetLookupViewNames(string schema)
        {
            try
            {
                if (schema == null || schema == "") throw new ApplicationException("No schema");
                // Same pattern, but the list comes back in the VIEW_NAMES parameter.
                _getLookupViews.SetParamValue("SCHEMANAME", schema);
                _getLookupViews.SetParamValue("VIEW_NAMES", DBNull.Value);
                _connection.Open();

                var retVal = _getLookupViews.ExecuteNonQuery();
                object value = _getLookupViews.GetParameterValueEx("VIEW_NAMES");
                StringCollection viewNames = null;

                if (value != null && value != DBNull.Value)
                {
                    // Same comma split without trimming as in GetCustPermTableNames.
                    string[] items = value.ToString().Split(',');
                    viewNames = new StringCollection();
                    foreach (var itm in items)
                        viewNames.Add(itm);
                }
                return viewNames;
            }
            catch (Exception ex)
            {
                _exception.ErrorMessage("Fehler beim Lesen der Lookup-ViewNames in GetLookupViewNames!", ex);
                return null;
            }
            finally
            {
                _connection.Close();
            }
        }

        /// <summary>
        /// Returns the id the procedure writes to O_REPOSITORY_ITEM, or 0 if it is NULL. Unlike the
        /// readers above, validation and database errors are not caught and propagate to the
        /// caller.
        /// </summary>
        public int CreateRepositoryItem(
            string archive,
            int archiveId,
            string repositoryName,
            string repositoryDesc,
            string internalId,
            string componentId,
            string owner,
            string tableName,
            HierarchyCommon.RepositoryObjectType repositoryObjectType,
            int archiveUnitID,
            bool showClassification,
            out int classificationHierarchyID,
            int masterRepositoryItem,
            int tenantId,
            HierarchyCommon.RepositorySecurityMode securityMode,
            int defaultAclId,
            string customPermTable,
            HierarchyCommon.PreprocessedPermStructure permStruct,
            int ancestorRepositoryId,
            bool createNewOrGetExistingRepository = true
            )
        {
            int repositoryItem = 0;
            int repositoryItemPermGroup = 0;

            // Set before any other work, so the out value is 0 unless the procedure supplies a
            // classification hierarchy.
            classificationHierarchyID = 0;

            // Whitespace-only values count as missing. The checks run in this order, so the first
            // missing value decides the message.
            if (repositoryName == null || repositoryName.Trim() == "")
                throw new Exception("RepositoryName erforderlich");
            if (internalId == null || internalId.Trim() == "")
                throw new Exception("InternalId erforderlich");
            if (tableName == null || tableName.Trim() == "")
                throw new Exception("TableName erforderlich");
            if (archive == null || archive.Trim() == "")
                throw new Exception("Archivname erforderlich");
            if (repositoryObjectType == HierarchyCommon.RepositoryObjectType.Unknown)
                throw new Exception("RepositoryObjectType erforderlich");

            if (repositoryObjectType == HierarchyCommon.RepositoryObjectType.UserView)
            {
                // For user views the owner prefix is stripped up to the first dot, e.g.
                // "OWNER.V_DOCS" becomes "V_DOCS". Without a dot, IndexOf returns -1, the start
                // index is 0, and the name stays unchanged.
                tableName = tableName.Substring(tableName.IndexOf('.')+1);
            }


            string documentTable = "";
            string documentView = "";


            // Document-Table / Document-View may be empty for NORNENIA-User-Tables and Views without Archive-Link
            if (archiveUnitID > 0)
            {
                Nornenia.Archive.INorneniaArchive norneniaArchive = Nornenia.Archive.Common.NorneniaArchiveConnect.GetNorneniaArchiveAnonymous();
                // The archive unit id is narrowed to short for the archive lookup.
                var tableNames = norneniaArchive.GetTableName(norneniaArchive.GetArchiveID(archive), (short)archiveUnitID);
                // Desc must have the form "table.view". The part before the first dot is the
                // document table and the part after it is the view. A Desc without a dot makes
                // index 1 throw.
                documentTable = tableNames.Desc.Split(new char[] { '.' })[0];
                documentView = tableNames.Desc.Split(new char[] { '.' })[1];
            }

            using (DBConnectionLogger con = wpcommon.ConfigurationFileManager.DefaultArchiveDbConnectionLogger)
            using (var trans = con.BeginTransaction())
            {
                // Reads the columns of owner.tableName inside the transaction and maps each column
                // type for the configured database type. The mapped values are not kept.
                foreach (var column in con.ReadTableColums(trans, owner + "." + tableName))
                {
                    Nornenia.DB.DBAccess.GetColumnDataType(wpcommon.ConfigurationFileManager.NorneniaDbType, column.Type);
                }

                // When false, an existing repository with the same name and tenant aborts
                // creation. When true, the default, this check is skipped and duplicates are left
                // to the stored procedure.
                if (!createNewOrGetExistingRepository)
                {
                    using (var cmd = con.CreateCommand(trans))
                    {
                        // AddParameterIn returns the placeholder text that is concatenated into
                        // the SQL. Name and tenant are therefore bound as parameters, and only the
                        // configured schema is inserted as text.
                        cmd.CommandText = "SELECT REP_NAME FROM " + wpcommon.ConfigurationFileManager.NorneniaDbSchema + ".NORNENIA_REPOSITORY WHERE REP_NAME = " +
                                            cmd.AddParameterIn("REP_NAME", DbType.String, repositoryName, 50) + " AND TENANT_ID = " +
                                            cmd.AddParameterIn("TENANT_ID", DbType.Int32, tenantId);

                        var result = cmd.ExecuteScalar();
                        // ExecuteScalar returns null when no row matches, so any returned value
                        // means a duplicate.
                        if (result != null)
                            throw new Exception(string.Format("Repository '{0}' für Mandant '{1}' existiert schon.", repositoryName, tenantId));
                    }
                }


                using (var sqlcmd = con.CreateCommandLogger(trans))
                {
                    sqlcmd.CommandType = CommandType.StoredProcedure;
                    // The procedure is qualified with this._schema, while the duplicate check
                    // above uses the configured Nornenia schema.
                    sqlcmd.CommandText = this._schema + ".REPOSITORY_PACK.CREATEREPOSITORYITEM";

                    // Eingabewerte:
                    var pRepositoryName = sqlcmd.AddParameterIn("I_REPOSITORY_NAME", System.Data.DbType.String, repositoryName);
                    var pInternalId = sqlcmd.AddParameterIn("I_INTERNAL_ID", System.Data.DbType.String, internalId);
                    var pComponentId = sqlcmd.AddParameterIn("I_COMPONENT_ID", System.Data.DbType.String, componentId);
                    // Owner, table name and archive are uppercased before binding.
                    var pOwner = sqlcmd.AddParameterIn("I_OWNER", System.Data.DbType.AnsiString, owner.ToUpper());
                    var pTableName = sqlcmd.AddParameterIn("I_TABLE_NAME", System.Data.DbType.AnsiString, tableName.ToUpper());
                    var pArchive = sqlcmd.AddParameterIn("I_ARCHIVE", System.Data.DbType.AnsiString, archive.ToUpper());
                    // archiveId is bound as Int16, so it must fit a short.
                    var pArchiveId = sqlcmd.AddParameterIn("I_ARCHIVE_ID", System.Data.DbType.Int16, archiveId);
                    var pMasterRepository = sqlcmd.AddParameterIn("I_MASTER_REPOSITORY", System.Data.DbType.Int32, masterRepositoryItem);
                    var pTenantId = sqlcmd.AddParameterIn("I_TENANT_ID", DbType.Int32, tenantId);
                    // 0 means "no ancestor" and is sent as NULL. Any other value, including a
                    // negative one, is passed through unchanged.
                    if (ancestorRepositoryId == 0)
                        sqlcmd.AddParameterIn("I_ANCESTOR_REPOSITORY", System.Data.DbType.Int32, System.DBNull.Value);
                    else
                        sqlcmd.AddParameterIn("I_ANCESTOR_REPOSITORY", System.Data.DbType.Int32, ancestorRepositoryId);
                    // The security mode enum is sent as its integer value.
                    sqlcmd.AddParameterIn("I_SECURITY_MODE", DbType.Int32, securityMode);
                    sqlcmd.AddParameterIn("I_DEFAULT_ACL", DbType.Int32, defaultAclId);
                    // Both null and "" are sent as NULL.
                    if (string.IsNullOrEmpty(customPermTable))
                        sqlcmd.AddParameterIn("I_CUSTOM_PERM_TABLE", DbType.String, DBNull.Value);
                    else
                        sqlcmd.AddParameterIn("I_CUSTOM_PERM_TABLE", DbType.String, customPermTable);

                    // Document table and view stay "" when archiveUnitID is 0 or negative, because
                    // the archive lookup above was skipped.
                    sqlcmd.AddParameterIn("I_DOCUMENT_TABLE", DbType.AnsiString, documentTable);
                    var pDocTable = sqlcmd.AddParameterIn("I_DOCUMENT_VIEW", DbType.AnsiString, documentView);

                    // Ausgabewerte:
                    var pReposioryItem = sqlcmd.AddParameter("O_REPOSITORY_ITEM", System.Data.DbType.Int32, ParameterDirection.Output, System.DBNull.Value);
                    // Both output parameters start as DBNull and are read back after execution.
                    var pClassificationHierarchy = sqlcmd.AddParameter("O_CLASSIFICATION_HIERARCHY", System.Data.DbType.Int32, ParameterDirection.Output, System.DBNull.Value);

                    // Optionale Eingabeparameter:
                    if (archiveUnitID == 0)
                        sqlcmd.AddParameterIn("I_ARCHIVE_UNIT", System.Data.DbType.Int32, System.DBNull.Value);
                    else
                        sqlcmd.AddParameterIn("I_ARCHIVE_UNIT", System.Data.DbType.Int32, archiveUnitID);

                    // Nur wenn auch vorhanden wird die Längenbeschränkung der Spalte berücksichtigt:
                    if (repositoryDesc == null || repositoryDesc.Trim() == "")
                        sqlcmd.AddParameterIn("I_DESC", System.Data.DbType.String, System.DBNull.Value);
                    else
                        sqlcmd.AddParameterIn("I_DESC", System.Data.DbType.String, repositoryDesc);

                    // The enum is passed by name, e.g. UserView is sent as "UserView".
                    sqlcmd.AddParameterIn("I_REPOSITORY_OBJECT_TYPE", System.Data.DbType.String, repositoryObjectType.ToString());
                    
                    sqlcmd.AddParameterIn("I_SHOW_CLASSIFICATION", System.Data.DbType.Boolean, showClassification);


                    if (permStruct != null)
                    {
                        if (!string.IsNullOrEmpty(permStruct.PreprocessedPermSQL))
                        {
                            // The preprocessed permission SQL is sent as UTF-8 bytes in a binary
                            // parameter rather than as a string.
                            var encoding = new System.Text.UTF8Encoding();
                            byte[] PreprocessedPermSQLBuffer = encoding.GetBytes(permStruct.PreprocessedPermSQL);
                            sqlcmd.AddParameterIn("I_PREPROCESSED_PERM_SQL_CHECK", System.Data.DbType.Binary, PreprocessedPermSQLBuffer);
                        }
                        else
                            sqlcmd.AddParameterIn("I_PREPROCESSED_PERM_SQL_CHECK", System.Data.DbType.Binary, System.DBNull.Value);

                        if (permStruct.CustomColumns.Count > 0)
                        {
                            // Each column is followed by a comma, so {"A","B"} becomes "A,B," with
                            // a trailing comma.
                            string colList = "";
                            foreach (var col in permStruct.CustomColumns)
                                colList += col + ",";
                            sqlcmd.AddParameterIn("I_CUSTOM_COLUMNS", System.Data.DbType.String, colList);
                        }
                        else
                            sqlcmd.AddParameterIn("I_CUSTOM_COLUMNS", System.Data.DbType.String, System.DBNull.Value);
                    }
                    else
                    {
                        // Without a permission structure, both permission parameters are sent as
                        // NULL.
                        sqlcmd.AddParameterIn("I_PREPROCESSED_PERM_SQL_CHECK", System.Data.DbType.Binary, System.DBNull.Value);
                        sqlcmd.AddParameterIn("I_CUSTOM_COLUMNS", System.Data.DbType.String, System.DBNull.Value);
                    }

                    // Sets the transaction on the command that was created with it, before
                    // executing.
                    sqlcmd.Transaction = trans;
                    int retval = sqlcmd.ExecuteNonQuery();

                    // If the output is NULL, repositoryItem stays 0, and that 0 is what the steps
                    // below and the caller receive.
                    object value = sqlcmd.GetParameterValueEx("O_REPOSITORY_ITEM");
                    if (value != null && value != System.DBNull.Value)
                        repositoryItem = Convert.ToInt32(value);

                    value = sqlcmd.GetParameterValueEx("O_CLASSIFICATION_HIERARCHY");
                    if (value != null && value != System.DBNull.Value)
                        classificationHierarchyID = Convert.ToInt32(value);

                }

                // Only independent tables and lookup views get a document-table configuration. It
                // is keyed by masterRepositoryItem and archiveUnitID, not by the newly created
                // item id.
                if (repositoryObjectType == HierarchyCommon.RepositoryObjectType.IndepTable || repositoryObjectType == HierarchyCommon.RepositoryObjectType.LookupView)
                {
                    using (var cmd = con.CreateCommandLogger(trans))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.CommandText = this._schema + ".DOCUMENT_ADMIN.CREATE_DOCUMENT_TABLE_CONFIG";

                        cmd.AddParameterIn("I_BB_XLINK_REPOSITORY", System.Data.DbType.Int32, masterRepositoryItem);
                        cmd.AddParameterIn("I_TABLE_UNIT", System.Data.DbType.Int32, archiveUnitID);

                        cmd.AddParameterIn("I_OWNER", System.Data.DbType.String, owner);
                        cmd.Transaction = trans;

                        var retVal = cmd.ExecuteNonQuery();
                    }
                }

                // CustomPerms1 requires a non-null permStruct, because its permTableName is read
                // below. A null permStruct throws before Commit is reached.
                if (securityMode == HierarchyCommon.RepositorySecurityMode.CustomPerms1)
                {
                    HierarchyCommon.RepExtendedPropertyList extProps = new HierarchyCommon.RepExtendedPropertyList();
                    // Marks the new item's query-creation phase as "Preprocessed1" in its extended
                    // properties, in the same transaction.
                    extProps.Add(HierarchyCommon.RepExtendedPropertyKeys.QueryCreationPhase.ToString(),
                        "Preprocessed1");
                    var result = SaveExtendedProperties(con, trans, wpcommon.ConfigurationFileManager.NorneniaDbSchema, repositoryItem, extProps);

                    HierarchyCommon.Repository repository = new HierarchyCommon.Repository();
                    repository.owner = owner;
                    repository.permissionTableName = permStruct.permTableName;
                    repository.PreprocessedPermStructure = permStruct;
                    // Creates or alters the preprocessed permission table for this owner and
                    // permission structure inside the open transaction.
                    CreateOrAlterPreprocessedTable(con, trans, owner, repository);
                }

                // Commit is reached only when every step above completed without throwing.
                // Otherwise the transaction is disposed uncommitted.
                trans.Commit();
            }
			
            return repositoryItem;
        }

    }
}
