/*
 * Reads and writes classification-hierarchy data: it resolves a repository's archive and unit
 * state, looks up repository fields and foreign-key constraints, creates and deletes hierarchy
 * levels, and edits XML view mappings and localization rows. Most public methods open their own
 * connection from DBConn and dispose it before returning. CreateLevel can instead join a caller's
 * connection and transaction. Queries are built per database type, with MSSQL and Oracle given
 * separate SQL text. The two Cmd... methods only build recursive update commands and return them,
 * so the caller must fill their parameters, execute them and dispose them.
 */
namespace HierarchyModule;

using HierarchyCommon;

using Nornenia;
using Nornenia.Archive;
using Nornenia.DB;
using Nornenia.DB; using static Nornenia.DB.DBAccess;

using SearchBoxCommon;

using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlTypes;
using System.Linq;

public partial class DataAccess : IDocTemplatesDataAccess {
    /// <summary>
    /// Sets the archive id of the repository if not provided and verifies validity of archive and archive unit.
    /// Reads archive unit's name.
    /// Reads permission structure when necessary.
    /// </summary>
    private void ApplyArchiveState(global::Nornenia.DB.DBAccess.NorneniaDBConnection dbConn, NorneniaDBCommandBuilder.Update cmdUpdAdditionalInfo,
                                   IList<ArchiveInfo> availArchives, Repository repository) {
        // The repository's stored archive id is preferred for the lookup; the archive name is used
        // only when no id is stored yet.
        ArchiveInfo proposedArchInfo;
        if (repository.archiveID != 0) {
            proposedArchInfo = availArchives.FirstOrDefault(r => r.Id == repository.archiveID);
        } else {
            proposedArchInfo = availArchives.FirstOrDefault(r => r.Name == repository.archive);
        }

        // A missing match is recognized by an Id of 0 rather than by a null check.
        var found = proposedArchInfo.Id != 0;

        // An archive found by name has its id written back through the caller's prepared update
        // command and copied into the in-memory repository, so later loads can look it up by id.
        // Nothing is written when the id was already set.
        if (found && repository.archiveID == 0) {
            cmdUpdAdditionalInfo.SetParamValue(Q.tblRepositories.Cix_ArchiveId, proposedArchInfo.Id);
            cmdUpdAdditionalInfo.SetParamValue(Q.tblRepositories.RepositoryId, repository.repositoryID);
            cmdUpdAdditionalInfo.Execute();

            repository.archiveID = proposedArchInfo.Id;
        }

        // Only archive views and the three doc template kinds need a valid archive and unit; for
        // other object types a missing archive changes no status.
        if (repository.repositoryObjectType == RepositoryObjectType.ArchiveView
            || repository.repositoryObjectType == RepositoryObjectType.DocTemplate
            || repository.repositoryObjectType == RepositoryObjectType.DocTemplateFolder
            || repository.repositoryObjectType == RepositoryObjectType.DocTemplateView) {

            if (!found) {
                repository.Status = ComponentStatus.Invalid;
                log.Error(String.Format("Invalid repository ({0}, id = {1}) - defined archive_id ({2}) cannot be retrieved", repository.repositoryName, repository.repositoryID, repository.archive));
            } else {
                // A non-standard archive status is copied onto the repository, and a non-standard
                // unit status below then overrides it. For example, an archive with status A and a
                // unit with status B leave the repository with B; if the unit is missing, the
                // repository ends as Invalid.
                if (proposedArchInfo.Status != ComponentStatus.Standard) {
                    repository.Status = proposedArchInfo.Status;
                }

                // The unit is searched only inside the matched archive's own Units, by the
                // repository's archiveUnitID. As with the archive, an Id of 0 means no match.
                var unitInfo = proposedArchInfo.Units.FirstOrDefault(u => u.Id == repository.archiveUnitID);
                var unitFound = unitInfo.Id != 0;

                if (!unitFound) {
                    repository.Status = ComponentStatus.Invalid;
                    log.Error(string.Format("Invalid repository ({0}, id = {1}) - defined archive_id ({2}) and archive_unit_id ({3}) cannot be retrieved", repository.repositoryName, repository.repositoryID, repository.archiveID, repository.archiveUnitID));
                } else {
                    repository.archiveUnitName = unitInfo.Name;
                    if (unitInfo.Status != ComponentStatus.Standard) {
                        repository.Status = unitInfo.Status;
                    }
                }
            }
        }

        // When loaded by NorneniaLoader, repository views and doc template folders are always treated
        // as views, while tables are checked against the database; otherwise only doc template
        // tables are checked and IsView is left unchanged for the rest.
        if (HierarchyModule.InitializedBy == HierarchyModule.ModuleInitializedBy.NorneniaLoader) {
            if (repository.repositoryObjectType == RepositoryObjectType.RepositoryView
                || repository.repositoryObjectType == RepositoryObjectType.DocTemplateFolder) {
                repository.IsView = true;
            } else if (repository.repositoryObjectType == RepositoryObjectType.RepositoryTable
                       || repository.repositoryObjectType == RepositoryObjectType.DocTemplateTable) {
                // Whether the table is a view is decided by asking the database about the owner
                // and table name, outside any transaction.
                repository.IsView = dbConn.ViewExists(repository.owner, repository.tableName, tran: null);
            }

        } else {
            if (repository.repositoryObjectType == RepositoryObjectType.DocTemplateTable) {
                repository.IsView = dbConn.ViewExists(repository.owner, repository.tableName, tran: null);
            }
        }

        //Permission structure
        if (repository.SecurityMode == RepositorySecurityMode.SecuredByPermTable) {
            // The column structure of the permission table is read only for repositories secured
            // by a permission table. It is stored in the preprocessed permission structure for
            // later use.
            repository.PreprocessedPermStructure.PermTableStruct = RepositoryDB.DataAccess.GetTableStructure(dbConn,
                                                                                                             trans: null,
                                                                                                             repository.owner,
                                                                                                             repository.permissionTableName);
        }
    }

    /// <summary>
    /// Asks the P_REP_GET_FOREIGN_KEY procedure for the constraint that links the FK repository's
    /// table to the PK repository's table. It then returns the FK repository's field registered
    /// under that constraint name, or null when no name comes back. Both repositories must be
    /// non-null, or an exception is thrown.
    /// </summary>
    public HierarchyCommon.RepositoryField GetTablesForeignKey(HierarchyCommon.Repository pkRepository,
                                                               HierarchyCommon.Repository fkRepository) {
        HierarchyCommon.RepositoryField result = null;

        using (var dbConn = this.DBConn) {
            if (pkRepository == null) {
                throw new Exception($"Nornenia.DB.DBAccess.DataAccess.GetTablesForeignKey(): pkRepository ({pkRepository}) is null!!!");
            }

            if (fkRepository == null) {
                throw new Exception($"Nornenia.DB.DBAccess.DataAccess.GetTablesForeignKey(): fkRepository ({fkRepository}) is null!!!");
            }

            // An empty string marks "no constraint found" and leads to a null result below.
            string fkObjName = "";

            using (var cmdGetTablesForeignKey = dbConn.CreateCommand(trans: null)) {
                cmdGetTablesForeignKey.CommandType = CommandType.StoredProcedure;

                /*
                    PROCEDURE P_REP_GET_FOREIGN_KEY (
                       pTABLE_NAME IN VARCHAR2,   /- PK table name -/
                       pOWNER IN VARCHAR2,  /- PK table owner -/
                       pFK_TABLE_NAME IN VARCHAR2,  /- FK table name -/
                       pFK_OWNER IN VARCHAR2,  /- FK table owner -/
                       pc_CON_NAME OUT VARCHAR2)  /- name of an existing constraint #
                */

                cmdGetTablesForeignKey.CommandText = "P_REP_GET_FOREIGN_KEY";

                string tbl_name = cmdGetTablesForeignKey.AddParameterIn("pTABLE_NAME", DbType.AnsiString, pkRepository.tableName);
                string own = cmdGetTablesForeignKey.AddParameterIn("pOWNER", DbType.AnsiString, pkRepository.owner);
                string fk_tbl = cmdGetTablesForeignKey.AddParameterIn("pFK_TABLE_NAME", DbType.AnsiString, fkRepository.tableName);
                string fk_own = cmdGetTablesForeignKey.AddParameterIn("pFK_OWNER", DbType.AnsiString, fkRepository.owner);
                // The procedure is executed and read only on MSSQL. On other database types
                // fkObjName stays empty, so the method returns null.
                if (_dbType == DatabaseType.MSSQL) {
                    using (var idr0 = cmdGetTablesForeignKey.ExecuteReader()) {
                        while (idr0.Read()) {
                            // If several rows are returned, the last row's constraint name wins; a
                            // DB null counts as no constraint.
                            fkObjName = idr0.IsDBNull(idr0.GetOrdinal("pc_CON_NAME")) ? "" : idr0["pc_CON_NAME"].ToString();
                        }

                        idr0.Close();
                    }
                }

                // The field is resolved through the module's cached FK repository, indexing its
                // field list by the constraint name.
                result = fkObjName != "" ? HierarchyModule.Instance.GetRepository(fkRepository.repositoryID, false).repositoryFieldList[fkObjName] : null;
            }
        }

        return result;
    }

    /// <summary>
    /// Returns every field defined for the repository, each paired with the level that uses it in
    /// the given classification hierarchy, if any. The outer join keeps fields that no level of
    /// that hierarchy uses.
    /// </summary>
    public HierarchyCommon.RepositoryFieldList GetRepositoryFieldListWithAssocClassLevels(int repositoryID, int classificationHierarchyID) {
        HierarchyCommon.RepositoryFieldList lst = new HierarchyCommon.RepositoryFieldList();

        using (NorneniaDBConnection con = this.DBConn) {
            using (NorneniaDBCommand cmdGetRepositoryFieldList = con.CreateCommand(trans: null)) {
                cmdGetRepositoryFieldList.CommandType = CommandType.Text;
                if (this._dbType == DatabaseType.MSSQL) {
                    // The MSSQL text uses a LEFT JOIN that filters the hierarchy id inside the ON
                    // clause, so the filter does not drop unmatched fields.
                    cmdGetRepositoryFieldList.CommandText = ($"SELECT ORD_REP_ID,{Environment.NewLine}"
                                                                  + $"  ORD_ID,{Environment.NewLine}"
                                                                  + $"  REP_FIELD_NAME,{Environment.NewLine}"
                                                                  + $"  ACL_ID,{Environment.NewLine}"
                                                                  + $"  CIX_LEVEL_ID,{Environment.NewLine}"
                                                                  + $"  FT_TOKENIZE,{Environment.NewLine}"
                                                                  + $"  FT_EXCLUDE{Environment.NewLine}"
                                                                  + $"FROM {this.tblRepFieldDef} rd left join {this.tblHierLev} fl on rd.ORD_ID=fl.ORD_REP_FIELD_ID and fl.CIX_ID = @class_hier_id{Environment.NewLine}"
                                                                  + "  where ORD_REP_ID = @rep_id");
                } else if (_dbType.IsOracle()) {
                    // Oracle's (+) markers on the level table give the same outer join, including
                    // on the hierarchy id condition.
                    cmdGetRepositoryFieldList.CommandText = ($"SELECT ORD_REP_ID,{Environment.NewLine}"
                                                                  + $"  ORD_ID,{Environment.NewLine}"
                                                                  + $"  REP_FIELD_NAME,{Environment.NewLine}"
                                                                  + $"  ACL_ID,{Environment.NewLine}"
                                                                  + $"  CIX_LEVEL_ID,{Environment.NewLine}"
                                                                  + $"  FT_TOKENIZE,{Environment.NewLine}"
                                                                  + $"  FT_EXCLUDE{Environment.NewLine}"
                                                                  + $"FROM {this.tblRepFieldDef} rd, {this.tblHierLev} fl{Environment.NewLine}"
                                                                  + $"  WHERE ORD_REP_ID = :rep_id{Environment.NewLine}"
                                                                  + $"  AND rd.ORD_ID = fl.ORD_REP_FIELD_ID(+) AND fl.CIX_ID(+) = :class_hier_id");
                }

                var p_rep_id = cmdGetRepositoryFieldList.AddParameterIn("rep_id", DbType.Int32, repositoryID);
                var p_class_hier_id = cmdGetRepositoryFieldList.AddParameterIn(HierarchyCommon.KFN.CIX_ID, DbType.Int32, classificationHierarchyID);
                using (IDataReader idr1 = cmdGetRepositoryFieldList.ExecuteReader()) {
                    while (idr1.Read()) {
                        HierarchyCommon.RepositoryField field = new HierarchyCommon.RepositoryField();
                        field.RepositoryID = idr1.ConvertValue<int>(Q.RepositoryField.ORD_REP_ID);
                        field.RepositoryFieldID = idr1.ConvertValue<int>(Q.RepositoryField.ORD_ID);
                        field.ColumnName = idr1.ConvertValue<string>(Q.RepositoryField.REP_FIELD_NAME, "");
                        field.AclID = idr1.ConvertValue<int>(Q.RepositoryField.ACL_ID, 0);
                        // A field not used by any level in this hierarchy gets 0 here, because the
                        // joined level columns come back null.
                        field.ClassifLevelID = idr1.ConvertValue<int>(Q.RepositoryField.CIX_LEVEL_ID, 0);
                        field.Tokenize = idr1.ConvertValue<bool>(Q.RepositoryField.FT_TOKENIZE, false);
                        field.ExcludeFromFT = idr1.ConvertValue<bool>(Q.RepositoryField.FT_EXCLUDE);
                        lst.Add(field);
                    }
                }
            }
        }

        return lst;
    }

    /// <summary>
    /// Reads one repository field by its id on the caller's connection and transaction. The schema
    /// name is formatted into the query template, and the id becomes a where condition.
    /// </summary>
    public HierarchyCommon.RepositoryField GetRepositoryField(NorneniaDBConnection con, System.Data.IDbTransaction trans, string schema,
                                                              int repositoryFieldID) {
        HierarchyCommon.RepositoryField result = null;

        string select = string.Format(Q.tblDocRepositoryFields.Query, schema);
        Dictionary<string, object> conds = new Dictionary<string, object> {{Q.tblDocRepositoryFields.Cix_RepositoryFieldID, repositoryFieldID}};

        using (NorneniaDBCommand cmdGetRepositoryField = NorneniaDBCommandBuilder.SelectCommand(con, trans, sqlSelect: select, whereConds: conds)) {
            using (System.Data.IDataReader idr = cmdGetRepositoryField.ExecuteReader()) {
                // A result object is created before reading, so an id with no matching row returns
                // a field with default values, never null.
                result = new HierarchyCommon.RepositoryField();
                // Should several rows match, each overwrites the previous values and the last
                // row's values remain.
                while (idr.Read()) {
                    result.RepositoryID = idr.ConvertValue<int>(Q.RepositoryField.ORD_REP_ID);
                    result.RepositoryFieldID = idr.ConvertValue<int>(Q.RepositoryField.ORD_ID);
                    result.ColumnName = idr.ConvertValue<string>(Q.RepositoryField.REP_FIELD_NAME, "");
                    result.AclID = idr.ConvertValue<int>(Q.RepositoryField.ACL_ID, 0);
                    result.ComponentID = idr.ConvertValue<string>(Q.tblModules.Cix_ComponentId, "");
                    result.Tokenize = idr.ConvertValue<bool>(Q.RepositoryField.FT_TOKENIZE);
                    result.ExcludeFromFT = idr.ConvertValue<bool>(Q.RepositoryField.FT_EXCLUDE);
                }

                idr.Close();
            }
        }

        return result;
    }

    /// <summary>
    /// Calls DM_HIR_CreateLevel to add a level under parentLevelID in the hierarchy, bound to the
    /// repository and the foreign-key field. It returns the new level id taken from the procedure's
    /// output parameter.
    /// </summary>
    public int CreateLevel(int hierarchyID, int parentLevelID, int repositoryID, int foreignKeyID,
                           NorneniaDBConnection connection = null, System.Data.IDbTransaction transaction = null) {
        int ret = 0;

        bool ownContext = connection != null;
        // When a connection is passed in, the context wraps it and the given transaction.
        // Otherwise a new context is opened from the configured connection string with isolated
        // session variables.
        using (DBContext ctx = ownContext ? DBContext.CreateExternalDBContext(connection, transaction) : DBContext.CreateOwnDBContext(wpcommon.ConfigurationFileManager.NorneniaDbConnection, isolateSessionVariables: true)) {
            using (var cmdCreateLevel = ctx.Connection.CreateCommand(ctx.Transaction)) {
                cmdCreateLevel.CommandType = CommandType.StoredProcedure;
                cmdCreateLevel.CommandText = this._schema + ".DM_HIR_CreateLevel";

                var hpram_cmdCreateLevel = cmdCreateLevel.AddParameterIn(HierarchyCommon.KFN.CIX_ID, DbType.Int32, hierarchyID);
                var par1_param_cmdCreateLevel = cmdCreateLevel.AddParameterIn("ParentID", DbType.Int32, parentLevelID);

                var par2_param_cmdCreateLevel = cmdCreateLevel.AddParameterIn("rep_id", DbType.Int32, repositoryID);
                var par3_param_cmdCreateLevel = cmdCreateLevel.AddParameterIn(HierarchyCommon.KFN.CIX_ORD_DF_ID, DbType.Int32, foreignKeyID);
                // LevelID is an output parameter; the procedure must set it, since its value is
                // converted to an int after execution.
                var par_LevelID = cmdCreateLevel.AddParameterOut("LevelID", DbType.Int32);

                cmdCreateLevel.ExecuteNonQuery();
                // Convert.ToInt32 throws if the procedure leaves LevelID as a DB null.
                ret = Convert.ToInt32(cmdCreateLevel.ParametersNornenia["LevelID"].Value);

                // Commit is called on the context after the level is read back, whichever kind of
                // context was created.
                ctx.Commit();
            }
        }

        return ret;
    }

    /// <summary>
    /// Sets the classification id of one level, found by hierarchy id and level id, in the
    /// hierarchy level table.
    /// </summary>
    public void UpdateFolderClassification(string archive, int hierarchyID, int levelID, int classificationID) {
        using (NorneniaDBConnection dbConn = this.DBConn) {
            NorneniaDBCommand update = dbConn.CreateCommand(trans: null);
            try {
                update.CommandType = CommandType.Text;
                // The statement can change at most the rows matching both ids; the count of
                // updated rows is not checked.
                update.CommandText = "UPDATE " + this.tblHierLev + " SET CIX_LEVEL_CL_ID = :class_id WHERE CIX_ID = :cix_id AND CIX_LEVEL_ID = :lev_id";
                update.AddParameterIn(HierarchyCommon.KFN.CIX_ID, DbType.Int32, hierarchyID);
                update.AddParameterIn("lev_id", DbType.Int32, levelID);
                var clPar = update.AddParameterIn("class_id", DbType.Int32, classificationID);

                int updated = update.ExecuteNonQuery();
            } finally {
                if (update != null) {
                    update.Dispose();
                }
            }
        }
    }

    /// <summary>
    /// Deletes every mapping row whose XML schema id appears among the given hierarchies. Nothing
    /// is executed when the collection is empty.
    /// </summary>
    public void DeleteDocXmlViewHierarchies(HierarchyCommon.XmlViewHierarchies docXmlViewHierarchies) {
        using (NorneniaDBConnection dbConn = this.DBConn) {
            string ids = "";
            string mappingTable = "";
            // Schema ids are collected into a comma list. The table is taken from the last entry,
            // so all rows are deleted from a single mapping table.
            foreach (int item in docXmlViewHierarchies.Keys) {
                HierarchyCommon.XmlViewHierarchy dxmlh = docXmlViewHierarchies[item];
                ids = ids + dxmlh.schemaID.ToString() + ",";
                mappingTable = dxmlh.mappingTable;
            }

            // For example, schema ids 5 and 9 give "5,9," before trimming and "5,9" after. An
            // empty collection leaves an empty string and returns before any SQL runs.
            ids = ids.TrimEnd(',');
            if (ids.Length == 0) {
                return;
            }

            // The ids are written directly into the IN list, not passed as parameters.
            string command = $"delete from {mappingTable} where XML_SCHEMA_ID in ({ids})";

            using (NorneniaDBCommand deleteCl = dbConn.CreateCommand(trans: null, command)) {
                int deleted2 = deleteCl.ExecuteNonQuery();
            }
        }
    }

    /// <summary>
    /// Assigns the hierarchy to the mapping rows of one XML schema, but only where no hierarchy is
    /// set yet.
    /// </summary>
    public void AssignDocXmlViewHierarchies(HierarchyCommon.XmlViewHierarchy docXmlViewHierarchy) {
        NorneniaDBConnection dbConn = this.DBConn;
        try {
            // The CASE expression touches every row of the mapping table, yet only rows with this
            // schema id and a null CIX_ID change. All other rows get their own CIX_ID back, so
            // existing assignments are kept.
            string command = "update " + docXmlViewHierarchy.mappingTable + " set CIX_ID = case when XML_SCHEMA_ID = " + docXmlViewHierarchy.schemaID.ToString() + " and CIX_ID is null then " + docXmlViewHierarchy.hierarchyID.ToString() + " else CIX_ID end";

            using (NorneniaDBCommand deleteCl = dbConn.CreateCommand(trans: null, command)) {
                int deleted = deleteCl.ExecuteNonQuery();
            }
        } finally {
            if (dbConn != null) {
                dbConn.Dispose();
            }
        }
    }

    /// <summary>
    /// Removes a classification hierarchy through DM_HIR_DeleteClassHierarchy, then refreshes the
    /// module's in-memory copy.
    /// </summary>
    public void DeleteHierarchy(int hierarchyID) {
        using (NorneniaDBConnection dbConn = this.DBConn) {
            NorneniaDBCommand delete = dbConn.CreateCommand(trans: null);
            try {
                delete.CommandType = CommandType.StoredProcedure;
                delete.CommandText = this._schema + ".DM_HIR_DeleteClassHierarchy";
                var cixPar = delete.AddParameterIn(HierarchyCommon.KFN.CIX_ID, DbType.Int32, hierarchyID);
                int updated = delete.ExecuteNonQuery();
            } finally {
                if (delete != null) {
                    delete.Dispose();
                }
            }
        }

        // The reload runs after the connection is disposed, so the cached hierarchy reflects the
        // completed delete.
        HierarchyModule.Instance.ReloadHierarchy(hierarchyID);
    }

    /// <summary>
    /// Removes one level of a hierarchy through DM_HIR_DeleteLevel.
    /// </summary>
    public void DeleteHierarchyLevel(int hierarchyID, int levelID) {
        NorneniaDBConnection dbConn = this.DBConn;
        try {
            using (NorneniaDBCommand delete = dbConn.CreateCommand(trans: null)) {
                delete.CommandType = CommandType.StoredProcedure;
                delete.CommandText = this._schema + ".DM_HIR_DeleteLevel";

                var cixPar = delete.AddParameterIn(HierarchyCommon.KFN.CIX_ID, DbType.Int32, hierarchyID);
                var levPar = delete.AddParameterIn("lev_id", DbType.Int32, levelID);
                // The flag is always 1, so the level is deleted even when it has child levels.
                var childPar = delete.AddParameterIn(Nornenia.API.KFN.Directories.EvenIfItHasChildLevels, DbType.Int32, 1);

                int updated = delete.ExecuteNonQuery();
            }
        } finally {
            if (dbConn != null) {
                dbConn.Dispose();
            }
        }
    }

    /// <summary>
    /// Deletes the row of DM_HIR_PRJ_AddInfo whose ID matches the given value.
    /// </summary>
    public void DeleteLocalization(int GUID) {
        using (NorneniaDBConnection dbConn = this.DBConn) {
            NorneniaDBCommand dc = dbConn.CreateCommand(trans: null);
            try {
                dc.CommandType = CommandType.Text;
                dc.CommandText = $"delete from {_schema}.DM_HIR_PRJ_AddInfo where ID = :GUID";
                dc.AddParameterIn("GUID", DbType.Int32, GUID);

                int deleted = dc.ExecuteNonQuery();
            } finally {
                if (dc != null) {
                    dc.Dispose();
                }
            }
        }
    }

    /// <summary>
    /// Runs the transactional overload inside a new transaction on a fresh connection and returns
    /// that overload's result.
    /// </summary>
    public int UpdateResultformat(int levelID, ResultFormat3 resultFormat) {
        using (NorneniaDBConnection dbConn = this.DBConn) {
            IDbTransaction trans = dbConn.BeginTransaction();
            try {
                int ret = this.UpdateResultformat(levelID, resultFormat, dbConn, trans);

                // Commit is reached only if the overload returns normally. If it throws, the
                // transaction is just disposed, uncommitted.
                trans.Commit();

                return ret;
            } finally {
                if (trans != null) {
                    trans.Dispose();
                }
            }
        }
    }

    /// <summary>
    /// Builds, but does not run, a command that copies a site id down the folder tree below a
    /// parent, in the given table. The caller owns the command and must set the parentId and siteId
    /// values, which both start at 0.
    /// </summary>
    public NorneniaDBCommand CmdSiteIdRecursively(string fullTableName, NorneniaDBConnection connection, IDbTransaction tran) {
        var cmdWPFTFileNewsToUpdate = connection.CreateCommand(tran);
        cmdWPFTFileNewsToUpdate.CommandType = CommandType.Text;
        // The parameter placeholders returned by AddParameterIn are formatted into the SQL as {1}
        // for the parent and {2} for the site. MSSQL uses a recursive CTE whose anchor takes the
        // parent's direct children whose site id differs (null treated as 0), then adds all their
        // descendants.
        if (cmdWPFTFileNewsToUpdate.IsMSSQL) {
            cmdWPFTFileNewsToUpdate.CommandText = string.Format("with sub_tab(xid, xsite_id) as (" + Environment.NewLine
                                                                + "  select xid, xsite_id from {0} where xparent_id = {1} and isnull(xsite_id, 0) <> {2} " + Environment.NewLine
                                                                + "    union all" + Environment.NewLine
                                                                + "  select a.xid, {2} from {0} a" + Environment.NewLine
                                                                + "    inner join sub_tab b on a.xparent_id = b.xid" + Environment.NewLine
                                                                + ") update sub_tab set xsite_id = {2}",
                                                                fullTableName,
                                                                cmdWPFTFileNewsToUpdate.AddParameterIn("parentId", DbType.Int32, 0),
                                                                cmdWPFTFileNewsToUpdate.AddParameterIn("siteId", DbType.Int32, 0));
        } else {
            // Oracle walks the tree with START WITH / CONNECT BY from rows whose parent is the
            // given id. Only rows whose XSITE_ID differs or is null are updated.
            cmdWPFTFileNewsToUpdate.CommandText = string.Format(@"update {0} ff set ff.XSITE_ID = {2}
 where ff.XSITE_ID != {2} or ff.XSITE_ID is null
 start with ff.XPARENT_ID = {1}
 connect by prior ff.XID=ff.XPARENT_ID",
                                                                fullTableName,
                                                                cmdWPFTFileNewsToUpdate.AddParameterIn("parentId", DbType.Int32, 0),
                                                                cmdWPFTFileNewsToUpdate.AddParameterIn("siteId", DbType.Int32, 0));
        }

        // The command is returned open on the caller's connection and transaction and is not
        // disposed here.
        return cmdWPFTFileNewsToUpdate;
    }

    /// <summary>
    /// Builds, but does not run, a command that sets the xndel flag on every folder below a parent.
    /// The caller fills parentId and the Int16 xndel value, executes the command and disposes it.
    /// </summary>
    public NorneniaDBCommand CmdDeleteFoldersRecursively(string folderFullTableName, NorneniaDBConnection connection,
                                                    IDbTransaction tran) {
        var cmdDeleteNews = connection.CreateCommand(tran);
        cmdDeleteNews.CommandType = CommandType.Text;
        // The MSSQL anchor keeps only direct children whose flag differs, treating null as 0. The
        // recursive part then adds all their descendants, whatever flag value each one has.
        if (cmdDeleteNews.IsMSSQL) {
            cmdDeleteNews.CommandText = string.Format(@"with sub_tab(xid, xndel) as (
  select xid, xndel from {0} where xparent_id = {1} and isnull(xndel,0) <> {2}
    union all
  select a.xid, {2} from {0} a
    inner join sub_tab b
    on a.xparent_id = b.xid
) update sub_tab set xndel = {2}",
                                                      folderFullTableName,
                                                      cmdDeleteNews.AddParameterIn("parentId", DbType.Int32, 0),
                                                      cmdDeleteNews.AddParameterIn("xndel", DbType.Int16, 0));
        } else {
            // Oracle starts at the parent's children and follows XID to XPARENT_ID links. It skips
            // rows that already carry the requested flag value.
            cmdDeleteNews.CommandText = string.Format(@"update {0} ff set ff.XNDEL = {2}
 where ff.XNDEL != {2} or ff.XNDEL is null
 start with ff.XPARENT_ID = {1}
 connect by prior ff.XID=ff.XPARENT_ID",
                                                      folderFullTableName,
                                                      cmdDeleteNews.AddParameterIn("parentId", DbType.Int32, 0),
                                                      cmdDeleteNews.AddParameterIn("xndel", DbType.Int16, 0));
        }

        return cmdDeleteNews;
    }
}
