/*
 * Loads repository definitions and their field metadata from the database and sorts them into
 * active and invalid collections. A first query gathers, per table ID, the document columns that
 * are not defined in that table's link table or permission table. Those columns are used later by
 * repositories in preprocessed-permission security mode. A stored procedure then returns rows
 * grouped by repository. The first row of each group builds the Repository and its result format,
 * and every row adds one RepositoryField. After reading, ApplyArchiveState runs for every
 * repository in both collections, on the same connection and with one shared update command.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Resources;
using System.Text;
using System.Xml.Serialization;
using HierarchyCommon;
using log4net;
using Nornenia;
using Nornenia.Archive;
using Nornenia.DB;
using Nornenia.DB; using static Nornenia.DB.DBAccess;
using SearchBoxCommon;
using wpcommon;
using System.Data;
using System.IO;

namespace HierarchyModule
{
    public partial class DataAccess : IDocTemplatesDataAccess
    {
        /// <summary>
        /// Gets repository info, split into active and invalid repositories
        /// </summary>
        public void GetRepositoryEntries(out RepositoryEntries repositories, out RepositoryEntries invalidRepositories, int repositoryID = 0)
        {
            // Both out collections are created before any query runs, so callers get empty
            // collections rather than null when the procedure returns no rows.
            repositories = new RepositoryEntries();
            invalidRepositories = new RepositoryEntries();

            // This stays null throughout and is passed as the @groupNames procedure parameter and
            // to the stopwatch log entry.
            string userGroupsCommaList = null;
            // Column captions for the fixed system-unit result format are read from this resource
            // set further down.
            ResourceManager rm = new ResourceManager("HierarchyModule.strings.strings", System.Reflection.Assembly.GetAssembly(GetType()));
            using (new NorneniaStopWatch(HierarchyModule.SwLog, "GetRepositoryEntries repositoryId", repositoryID, userGroupsCommaList))
            {
                // Maps a table ID to the names of its extra document columns; it is filled once
                // and only read while repositories are built.
                Dictionary<int, List<string>> customColumns = new Dictionary<int, List<string>>();
                using (NorneniaDBConnection norneniaDBConnection = wpcommon.ConfigurationFileManager.NorneniaDbConnection)
                {
                    // Rows come ordered by TABLEID, so all columns of one table arrive together.
                    // The loop below depends on that to create each table's list exactly once.
                    var selectCustomColumnsSql = string.Format(@"select sc.TABLEID, sc.columnName from {0}DocumentColumn sc
                                                                 inner join {0}CommonTables ct on ct.tableId = sc.TABLEID
                                                                 where sc.columnName not in (select columnname from {0}TableDef td where td.tableID = ct.LinkIDTable)
                                                                 and sc.columnName not in (select columnname from {0}TableDef tdp where tdp.tableid = ct.permissiontableid)
                                                                 and ci_state <> 3 and ct.ci_state <> 3
                                                                 order by sc.TABLEID", _schema);
                    using (NorneniaDBCommand cmd = norneniaDBConnection.CreateCommand(null, selectCustomColumnsSql))
                    using (IDataReader dr = cmd.ExecuteReader())
                    {
                        // A new list is started whenever the table ID changes from the previous
                        // row. For example, rows with IDs 5, 5, 7 give {5: [a, b], 7: [c]}.
                        int currentTableId = 0;
                        while (dr.Read())
                        {
                            int tableId = dr.ConvertValue<int>("Tableid");

                            if (currentTableId != tableId)
                            {
                                customColumns.Add(tableId, new List<string>());
                            }

                            currentTableId = tableId;

                            string columnName = dr.ConvertValue<string>("columnName");
                            customColumns[tableId].Add(columnName);
                        }
                    }

                    // The procedure name depends on the database type and is prefixed with the
                    // schema. For a database type that is neither MS SQL nor Oracle, it stays as
                    // the bare schema.
                    string schemaSP = "";
                    if (_dbType == DatabaseType.MsSql)
                    {
                        schemaSP = _schema + AppCore.PackedStringTable.ReadString(13294);
                    }
                    if (_dbType.IsOracle())
                    {
                        schemaSP = _schema + AppCore.PackedStringTable.ReadString(13355);
                    }
                    // The archive list is fetched once, before the reader opens. It is shared by
                    // the unit-name lookup for every row and by the ApplyArchiveState calls at the
                    // end.
                    IList<ArchiveInfo> archiveUnits = HierarchyModule.ConnectPaa().ListArchives(true);
                    using (NorneniaDBCommandBuilder.StoredProcedure proc = norneniaDBConnection.CreateProc(null, schemaSP,
                        new Dictionary<string, object>
                        {
                            { "@repositoryId", repositoryID },
                            { "@groupNames", userGroupsCommaList },
                            { "@activeOnly", 1 }
                        }
                    ))
                    {
                        // On Oracle the procedure returns its rows through a cursor parameter, so
                        // one is added before executing.
                        if (_dbType.IsOracle())
                        {
                            proc.AddParamCursor(AppCore.PackedStringTable.ReadString(13462));
                        }
                        using (IDataReader dr = proc.ExecuteReader())
                        {
                            // These locals carry the repository currently being built across
                            // reader rows. Its non-key fields gather in fieldList until the
                            // repository ID changes or the rows run out.
                            int currentRepositoryId = 0;
                            bool docCreatorIdColumnExists = false;
                            Repository repository = null;
                            RepositoryFieldList fieldList = null;
                            while (dr.Read())
                            {
                                int repositoryIdInDr = dr.ConvertValue<int>("repositoryID");
                                // A change of repository ID marks the first row of a new
                                // repository. This relies on the procedure returning all rows of
                                // one repository consecutively.
                                if (currentRepositoryId != repositoryIdInDr)
                                {

                                    // Before starting a new repository, the previous one is
                                    // finished: its collected non-key fields are appended after
                                    // any primary-key fields already added. The creator-column
                                    // flag is copied only if at least one non-key field was
                                    // collected.
                                    if (repository != null)
                                    {
                                        if (fieldList.Count > 0)
                                        {
                                            repository.repositoryFieldList.AddRange(fieldList);
                                            repository.docCreatorIdColumnExists = docCreatorIdColumnExists;
                                        }
                                    }

                                    // The flag and the field list are reset so that values from
                                    // the previous repository cannot leak into the new one.
                                    docCreatorIdColumnExists = false;
                                    repository = new Repository();
                                    fieldList = new RepositoryFieldList();

                                    repository.repositoryID = repositoryIdInDr;
                                    repository.repositoryName = dr.ConvertValue<string>("repositoryName");
                                    repository.description = dr.ConvertValue<string>("description");
                                    // ci_state defaults to 0 when missing. The resulting status
                                    // decides below whether the repository goes into the active or
                                    // the invalid collection.
                                    repository.Status = (ComponentStatus)dr.ConvertValue<int>("ci_state", 0);
                                    repository.repositoryObjectType = Repository.GetRepositoryObjTypeFromString(dr.ConvertValue<string>("repositoryObjectType"));

                                    repository.archive = dr.ConvertValue<string>("ms_archiveName");
                                    repository.archiveID = dr.ConvertValue<short>("ms_archiveID", 0);

                                    // Only these four object types read an archive unit ID. The
                                    // two individual types also record the ID of their master
                                    // (link) repository.
                                    var isLinkOrIndFromLinkOrIndCustom = repository.repositoryObjectType == RepositoryObjectType.Link
                                                                        || repository.repositoryObjectType == RepositoryObjectType.Individual
                                                                        || repository.repositoryObjectType == RepositoryObjectType.IndividualFromLink
                                                                        || repository.repositoryObjectType == RepositoryObjectType.LinkCustom;
                                    if (isLinkOrIndFromLinkOrIndCustom)
                                    {
                                        repository.archiveUnitID = dr.ConvertValue<int>("ms_archiveUnitID");
                                        if (repository.repositoryObjectType == RepositoryObjectType.Individual
                                            || repository.repositoryObjectType == RepositoryObjectType.IndividualFromLink)
                                        {
                                            repository.masterRepositoryID = dr.ConvertValue<int>("sys_in_LinkID");
                                        }
                                    }


                                    repository.owner = dr.ConvertValue<string>("ownerDB");
                                    repository.tableName = dr.ConvertValue<string>("tableName");
                                    
                                    repository.defaultACLID = dr.ConvertValue<int>("defaultACLID", 0);
                                    repository.tableID = dr.ConvertValue<int>("tableId");

                                    repository.classificationHierarchyID = dr.ConvertValue<int>("classificationHierarchyID");
                                    repository.permissionTableName = dr.ConvertValue<string>("permTableName", "");
                                    repository.InternalID = dr.ConvertValue<string>("InternalID", "");
                                    repository.ComponentID = dr.ConvertValue<string>("ComponentID", "");
                                    repository.tenantId = dr.ConvertValue<int>("tenantId");
                                    // A missing permissionMode becomes -1, which is cast to
                                    // RepositorySecurityMode as is.
                                    repository.SecurityMode = (RepositorySecurityMode)dr.ConvertValue<int>("permissionMode", -1);

                                    repository.AncestorRepositoryId = dr.ConvertValue<int>("ancestorRepositoryId");


                                    // Document-template repositories skip both extended-property
                                    // parsing and result-format setup, so those members keep
                                    // whatever Repository initialises them to.
                                    if (repository.repositoryObjectType != RepositoryObjectType.DocTemplatesParent
                                        && repository.repositoryObjectType != RepositoryObjectType.DocTemplatesChild)
                                    {
                                        byte[] extendedProp = dr.ConvertValue<byte[]>("extendedProperty");
                                        if (extendedProp != null)
                                        {
                                            // The stored bytes are copied into a stream and
                                            // rewound to the start, so the XmlSerializer reads the
                                            // whole document as a RepExtendedPropertyList.
                                            MemoryStream stream = new MemoryStream();
                                            stream.Write(extendedProp, 0, extendedProp.Length);
                                            stream.Seek(0, SeekOrigin.Begin);

                                            XmlSerializer serializer = new XmlSerializer(typeof(RepExtendedPropertyList));
                                            repository.ExtendedProperty.SetExtendedProperies((RepExtendedPropertyList)serializer.Deserialize(stream));
                                        }
                                    }



                                    // In preprocessed-permission mode the permission structure is
                                    // built from the permission table name. It gets its SQL from a
                                    // binary column decoded as UTF-8 with a marker string removed,
                                    // plus any custom columns found for the repository's table ID.
                                    if (repository.SecurityMode == RepositorySecurityMode.ProcessedPermTable)
                                    {
                                        repository.PreprocessedPermStructure = new PreprocessedPermStructure(repository.permissionTableName);
                                        byte[] preprocessedPermSql = dr.ConvertValue<byte[]>(AppCore.PackedStringTable.ReadString(13924));
                                        if (preprocessedPermSql != null)
                                        {
                                            UTF8Encoding encoding = new UTF8Encoding();
                                            repository.PreprocessedPermStructure.PreprocessedPermSQL = encoding.GetString(preprocessedPermSql).Replace(AppCore.PackedStringTable.ReadString(13967), "");
                                        }
                                        //custom columns
                                        if (customColumns.ContainsKey(repository.tableID))
                                        {
                                            // Custom columns are looked up by the repository's
                                            // tableID, which is the key used when the dictionary
                                            // was filled from sc.TABLEID.
                                            repository.PreprocessedPermStructure.CustomColumns.AddRange(customColumns[repository.tableID]);
                                        }
                                    }

                                    if (repository.repositoryObjectType != RepositoryObjectType.DocTemplatesParent
                                        && repository.repositoryObjectType != RepositoryObjectType.DocTemplatesChild)
                                    {
                                        // This comparison decides which result format is used.
                                        // Every unit other than the configured system unit uses
                                        // the stored resultFormat3. The system unit instead gets a
                                        // fixed set of six columns with captions taken from the
                                        // module resources. ApplyArchiveState sets archiveUnitName only
                                        // after all rows are read, so the unit's name is looked up here.
                                        string unitName = archiveUnits.Where(a => repository.archiveID != 0 ? a.Id == repository.archiveID : a.Name == repository.archive)
                                            .SelectMany(a => a.Units).FirstOrDefault(u => u.Id == repository.archiveUnitID).Name;
                                        // The archive lookup matches by archiveID when it is
                                        // non-zero and by archive name otherwise. For example,
                                        // archiveID 3 picks the archive with Id 3, while archiveID
                                        // 0 with archive "A" picks the archive named "A". Within
                                        // it, the unit with the repository's archiveUnitID is
                                        // chosen.
                                        if (unitName != wpcommon.ConfigurationFileManager.SystemArchiveUnit)
                                        {
                                            string resultFormat3 = dr.ConvertValue<string>("resultFormat3");
                                            if (!string.IsNullOrEmpty(resultFormat3))
                                            {
                                                repository.resultFormat = ResultFormat3.Deserialize(resultFormat3);
                                                repository.resultFormat.RepositoryID = repository.repositoryID;
                                                repository.resultFormat.ComponentID = repository.ComponentID;
                                            }
                                            else
                                            {
                                                repository.resultFormat = new ResultFormat3() { RepositoryID = repository.repositoryID, ComponentID = repository.ComponentID };
                                            }
                                        }
                                        else
                                        {

                                            // The system-unit format ignores any stored
                                            // resultFormat3 and always holds these six grid
                                            // columns, in this order.
                                            repository.resultFormat = new ResultFormat3()
                                            {
                                                RepositoryID = repository.repositoryID,
                                                ComponentID = repository.ComponentID
                                            };

                                            // Each caption comes from the module resource set
                                            // under a key equal to the DataField name.
                                            repository.resultFormat.GridColumns.Add(new GridColumn3() { DataField = "sys_in_ObjID", Caption = rm.GetString("sys_in_ObjID") });
                                            repository.resultFormat.GridColumns.Add(new GridColumn3() { DataField = "sys_in_Version", Caption = rm.GetString("sys_in_Version") });
                                            repository.resultFormat.GridColumns.Add(new GridColumn3() { DataField = "ms_arcState", Caption = rm.GetString("ms_arcState") });
                                            repository.resultFormat.GridColumns.Add(new GridColumn3() { DataField = "ms_fileName", Caption = rm.GetString("ms_fileName") });
                                            repository.resultFormat.GridColumns.Add(new GridColumn3() { DataField = "ms_fileSize", Caption = rm.GetString("ms_fileSize") });
                                            repository.resultFormat.GridColumns.Add(new GridColumn3() { DataField = "ms_diskID", Caption = rm.GetString("ms_diskID") });
                                        }
                                    }

                                    // Only ComponentStatus.Active counts as active; every other
                                    // status, including the default 0 from a missing ci_state,
                                    // lands in invalidRepositories.
                                    if (repository.Status == ComponentStatus.Active)
                                    {
                                        repositories.Add(repositoryIdInDr, repository);
                                    }
                                    else
                                    {
                                        invalidRepositories.Add(repositoryIdInDr,repository);
                                    }
                                    // Recording the ID here makes later rows of the same
                                    // repository skip the construction block and only add fields.
                                    currentRepositoryId = repositoryIdInDr;
                                    // new repository - reset the flag
                                    docCreatorIdColumnExists = false;
                                }

                                // Every reader row, including the first row of a repository,
                                // describes one field of the current repository.
                                RepositoryField repositoryField = new RepositoryField();
                                repositoryField.RepositoryID = repositoryIdInDr;
                                repositoryField.RepositoryFieldID = dr.ConvertValue<int>("repositoryFieldID");
                                repositoryField.ColumnName = dr.ConvertValue<string>("columnName");
                                // The creator column is recognised by name, ignoring case. The
                                // flag only reaches the repository when that repository is
                                // finished.
                                if (String.Equals(repositoryField.ColumnName, "DocumentCreatorId", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    docCreatorIdColumnExists = true;
                                }

                                // An empty DATATYPE falls back to a string field with
                                // DbType.AnsiString. Otherwise both types are derived from the
                                // database-specific type name.
                                string datatype = dr.ConvertValue<string>("DATATYPE");
                                if (!string.IsNullOrEmpty(datatype))
                                {
                                    repositoryField.DataType = _dbType.GetColumnDataType(datatype);
                                    repositoryField.DbType = wpcommon.ConfigurationFileManager.NorneniaDbType.GetColumnDbType(datatype);
                                }
                                else
                                {
                                    repositoryField.DataType = FieldType.String;
                                    repositoryField.DbType = DbType.AnsiString;
                                }
                                    
                                // On Oracle, string columns take their length from CHAR_LENGTH;
                                // all other cases use ColLength.
                                if (wpcommon.ConfigurationFileManager.IsOracle && repositoryField.IsStringDbType)
                                {
                                    repositoryField.DataLength = dr.ConvertValue<int>("CHAR_LENGTH");
                                }
                                else
                                {
                                    repositoryField.DataLength = dr.ConvertValue<int>("ColLength");
                                }
                                repositoryField.DataPrecision = dr.ConvertValue<int>("ColPrec");

                                // An Int field is widened to Decimal when its scale is missing or
                                // positive. For example, scale 2 or null gives Decimal, while
                                // scale 0 keeps Int.
                                repositoryField.Scale = dr.ConvertValue<int?>("ColScale");
                                if (repositoryField.DataType == FieldType.Int && (repositoryField.Scale == null || repositoryField.Scale > 0))
                                {
                                    repositoryField.DataType = FieldType.Decimal;
                                }

                                // Only the exact text "YES" marks a field nullable; a missing
                                // value reads as "" and gives false.
                                repositoryField.Nullable = (dr.ConvertValue<string>("IS_NULLABLE", "") == "YES");
                                repositoryField.IsPrimaryKey = dr.ConvertValue<bool>("IS_KEY", false);
                                repositoryField.AclID = dr.ConvertValue<int>("AclID");
                                repositoryField.ComponentID = dr.ConvertValue<string>("ComponentID");
                                // The duplicate check looks only at non-key fields gathered so far
                                // for this repository. A column name seen again in a later row is
                                // skipped.
                                if (!fieldList.Contains(repositoryField.ColumnName))
                                {
                                    // Primary-key fields go straight into the repository's field
                                    // list. Non-key fields wait in fieldList, so key fields always
                                    // come before the others.
                                    if (repositoryField.IsPrimaryKey)
                                    {
                                        repository.repositoryFieldList.Add(repositoryField);
                                    }
                                    else
                                    {
                                        fieldList.Add(repositoryField);
                                    }
                                }
                            }

                            // The last repository never sees an ID change, so it is finished here
                            // in the same way as inside the loop.
                            if (repository != null)
                            {
                                if (fieldList.Count > 0)
                                {
                                    repository.repositoryFieldList.AddRange(fieldList);
                                    repository.docCreatorIdColumnExists = docCreatorIdColumnExists;
                                }
                            }
                        }
                    }

                    // One update command on Sys_dc_Doc is built with initial values of 0 for
                    // ms_archiveID and the Sys_dc_DocID condition. The same object is handed to
                    // ApplyArchiveState for every repository.
                    using (NorneniaDBCommandBuilder.Update updateArchive = norneniaDBConnection.CreateUpdate(null, wpcommon.ConfigurationFileManager.NorneniaDbSchemaDot + "Sys_dc_Doc"))
                    {
                        updateArchive.AddSet("ms_archiveID", DbType.Int16, 0);
                        updateArchive.AddConditionEqual("Sys_dc_DocID", DbType.Int32, 0);

                        // Active repositories are processed first, then invalid ones, all on the
                        // connection that is still open inside the using block.
                        foreach (int key in repositories.Keys)
                        {
                            Repository repository = repositories[key];
                            ApplyArchiveState(norneniaDBConnection, updateArchive, archiveUnits, repository);
                        }

                        // Invalid repositories pass through the same ApplyArchiveState call, so
                        // both collections receive the same archive handling.
                        foreach (int key in invalidRepositories.Keys)
                        {
                            Repository repository = invalidRepositories[key];
                            ApplyArchiveState(norneniaDBConnection, updateArchive, archiveUnits, repository);
                        }
                    }
                }
            }
        }
    }
}
