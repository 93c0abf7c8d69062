/*
 * Builds SQL fragments and runs queries that link repository rows to item URIs in the site,
 * main-detail and archive-object hierarchies, and resolves URIs into caption-based named paths.
 * GetURIsforObject and BuildFulltextSql share the same level walk: a level of type Folder uses its
 * own chain of primary keys, and any other level uses its parent's chain. BuildLevelFieldList
 * feeds the select list and reader column map for GetURIsforObject, while BuildUriConditionSql and
 * FormatFieldForSql produce the URI-concatenation expression that BuildFulltextSql embeds in
 * full-text request SQL. BuildFulltextSql looks up foreign key names by level ID, in the map that
 * TryCollectForeignKeys fills.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using AppCore;
using HierarchyCommon;
using HierarchyModule;
using Nornenia.API;
using Nornenia.DB;
using Nornenia.DB; using static Nornenia.DB.DBAccess;
using Nornenia.Archive;
using Nornenia.Archive.Common;
using wpcommon;
using workplace;
using workplace.plugin;
using SearchBoxCommon;
using Nornenia.Unify.Common;

namespace HierarchyModule
{
    /// <summary>
    /// Hierarchy module class
    /// </summary>
    public partial class HierarchyModule : MarshalByRefObject, IModuleModel
    {
        #region private methods

        /// <summary>
        /// Builds the list of primary key fields of a level and all its parent levels
        /// </summary>
        /// <param name="lvl">Level information that is being processed</param>
        /// <param name="fieldList">The select list for the primary key fields</param>
        private List<SQLFieldInfo> BuildLevelFieldList(HierarchyLevel lvl, out string fieldList)
        {
            // The select list is built by appending, so it must start empty; an empty string is
            // left when lvl is already the root.
            fieldList = "";
            List<SQLFieldInfo> sqlFields = new List<SQLFieldInfo>();
            // One index runs across all levels, so each key column gets a unique position both in
            // the select list and in the reader.
            int index = 0;
            // Walks from the given level up to, but not including, the root, so the deepest
            // level's keys come first in the select list.
            for (HierarchyLevel level = lvl; !level.IsRoot; level = level.ParentLevel)
            {
                foreach (RepositoryField field in level.Repository.PrimaryKeys)
                {
                    SQLFieldInfo sqlField = new SQLFieldInfo(field.ColumnName, index, field.Tokenize, field.ExcludeFromFT, false, true, field.DataType, level.LevelID, false);
                    sqlFields.Add(sqlField);
                    // A separator read from the packed string table goes before every entry except
                    // the first; each entry qualifies the column with its level name, and the
                    // entry's position equals the index stored in the field info.
                    fieldList += string.Format(PackedStringTable.ReadString(49595), index > 0 ? PackedStringTable.ReadString(1542) : "", level.LevelName, field.ColumnName);
                    index++;
                }
            }
            // Reversing puts root-side levels first but keeps each Index as its select-list
            // position. Example: level 2 with key A and parent level 1 with key B give a select
            // list A (index 0), B (index 1), and the returned list [B:1, A:0].
            sqlFields.Reverse();
            return sqlFields;
        }

        /// <summary>
        /// Formats a column for use in the uri SQL, converting integer columns
        /// </summary>
        private string FormatFieldForSql(RepositoryField field, string column)
        {
            // All six signed and unsigned integer DbTypes are wrapped in a database-specific
            // format before being concatenated into the URI string; every other type is returned
            // unchanged.
            if (field.DbType == DbType.Int16 || field.DbType == DbType.Int32 || field.DbType == DbType.Int64 ||
                field.DbType == DbType.UInt16 || field.DbType == DbType.UInt32 || field.DbType == DbType.UInt64)
            {
                // Oracle and the other database type each use their own format string from the
                // packed string table.
                if (ConfigurationFileManager.NorneniaDbType.IsOracle())
                {
                    return string.Format(PackedStringTable.ReadString(49640), column);
                }
                return string.Format(PackedStringTable.ReadString(49665), column);
            }
            return column;
        }

        /// <summary>
        /// Get the uri SQL 
        /// </summary>
        /// <param name="lvl">Level information that is being processed</param>
        /// <param name="bPluginAware">Indicates if a plugin is used</param>
        /// <param name="eFtRequestSource">Indicates whether it is a Info News Feed request or not</param>
        private string BuildUriConditionSql(HierarchyLevel lvl, bool bPluginAware, FulltextTrigger.FtRequestSource eFtRequestSource, string paramSuffix)
        {
            string stmt = string.Empty;
            // The ItemURI is created only to supply the hierarchy's short URL, which becomes the
            // start of the URI literal.
            ItemURI itemUri = new ItemURI(lvl.HierarchyID);

            List<HierarchyLevel> hierarchyLevelList = new List<HierarchyLevel>();

            // The deepest level's ID is kept so that, for PermTreeMasterView requests, only that
            // level reads its key from a request parameter instead of a joined table column.
            int parentHierarchyLevelID = lvl.LevelID;
            HierarchyLevel hierarchyLevel = lvl;
            while (!hierarchyLevel.IsRoot)
            {
                hierarchyLevelList.Add(hierarchyLevel);
                hierarchyLevel = hierarchyLevel.ParentLevel;
            }
            // After the reverse, the list runs from the level just below the root down to lvl,
            // which matches the order of segments in the URI.
            hierarchyLevelList.Reverse();

            // The expression starts with the URI column, a concatenation and an opening quote
            // followed by the short URL; the level formats complete the literal.
            stmt = "URI || '" + itemUri.ShortUrl;

            int index = 0;
            string prefix = "";
            foreach (HierarchyLevel level in hierarchyLevelList)
            {
                foreach (RepositoryField field in level.Repository.PrimaryKeys)
                {
                    // For PermTreeMasterView the deepest level's key comes from a request column
                    // parameter. On Oracle the parameter name also carries paramSuffix and a
                    // column separator.
                    if (eFtRequestSource == FulltextTrigger.FtRequestSource.PermTreeMasterView && level.LevelID == parentHierarchyLevelID)
                    {
                        prefix = string.Format(Module.HierarchyModule.FullTextRebuild.REQUEST_COLUMN, DBUtility.ParameterPrefix, ConfigurationFileManager.IsOracle ? paramSuffix + DBUtility.ColumnSeparator : "", field.ColumnName);
                    }
                    else
                    {
                        // Every other key is referenced as level name, column separator and column
                        // name, which matches the aliases set up by the level's inner joins.
                        prefix = level.LevelName + DBUtility.ColumnSeparator + field.ColumnName;
                    }

                    // index counts levels, not fields, so every key of the first level uses the
                    // plain level format and all later levels use the tree format, which adds the
                    // tree separator before the level ID.
                    if (index == 0)
                    {
                        stmt += string.Format(Module.HierarchyModule.BasicHierarchy.URI_HIERARCHY_LEVEL_PK,
                                DBUtility.StringConcatenator, level.LevelID, ItemURI.HierarchyLevel.separator,
                                FormatFieldForSql(field, prefix));
                    }
                    else
                    {
                        stmt += string.Format(Module.HierarchyModule.BasicHierarchy.URI_HIERARCHY_TREE_LEVEL_PK,
                                DBUtility.StringConcatenator, ItemURI.HierarchyTree.separator, level.LevelID,
                                ItemURI.HierarchyLevel.separator, FormatFieldForSql(field, prefix));
                    }
                }
                // Incremented once per level after all of that level's keys, which drives the
                // first-level test above.
                index++;
            }

            // A true flag appends the URI_WITHOUT_PLUGIN tail. Otherwise Oracle appends an inner
            // join, and the other database type prepends a string from the packed string table.
            if (bPluginAware)
            {
                stmt += Module.HierarchyModule.BasicHierarchy.URI_WITHOUT_PLUGIN;
            }
            else
            {
                if (ConfigurationFileManager.NorneniaDbType.IsOracle())
                {
                    stmt += Module.HierarchyModule.BasicHierarchy.URI_WITH_PLUGIN_INNER_JOIN;
                }
                else
                {
                    stmt = PackedStringTable.ReadString(49854) + stmt;
                }
            }

            return stmt;
        }

        #endregion

        #region IMethodModel Members

        #region GetURIsforObject

        public List<ItemURI> GetURIsforObject(HierarchyCommon.Repository rep, List<NameValue> primaryKeys, EID eid, bool throwWhenNotFound)
        {
            List<ItemURI> uris = new List<ItemURI>();

            // The archive connection is used only to supply the location for EIDs of archive
            // document repositories.
            INorneniaArchive archive = NorneniaArchiveConnect.GetNorneniaArchiveAnonymous();

            using (var con = ConfigurationFileManager.NorneniaDbConnection)
            {
                // One command is reused for every level query, so its parameters have to be
                // cleared before each new query is built.
                using (NorneniaDBCommand sqlStatement = con.CreateCommand(null))
                {
                    // Only site and main-detail hierarchies are searched here; archive-object
                    // hierarchies are not included.
                    var hierarchyList = GetHierarchiesByType(HierarchyType.Site);
                    hierarchyList.AddRange(GetHierarchiesByType(HierarchyType.MainDetail));

                    // Handle master-detail hierarchies seperately
                    // only archive object is interesting for us
                    foreach (Hierarchy hierarchy in hierarchyList)
                    {
                        // Hierarchies with no level backed by this repository add nothing and are
                        // skipped.
                        List<HierarchyLevel> hierarchyLevelList = GetHierarchyLevelsByRepId(hierarchy.HierarchyID, rep.repositoryID);
                        if (hierarchyLevelList.Count == 0)
                            continue;

                        if (hierarchy.HierarchyType == HierarchyType.MainDetail)
                        {
                            // if hierarchy type is 'main detail' we don't need to get down to detail level
                            // we only need to retrun information that main level was found, as later it's not going to be detail level
                            // it's going to be main level object that we'll use to retrieve detail objects
                            ItemURI itemUri = new ItemURI(hierarchy.HierarchyID);
                            // A main-detail match adds one URI per hierarchy that carries only the
                            // hierarchy ID and the passed EID, with no database query.
                            itemUri.Eid = eid;
                            uris.Add(itemUri);
                            continue;
                        }

                        // hierachy is for sites
                        ItemURI uri = new ItemURI(hierarchy.HierarchyID);
                        ItemURI.HierarchyTree hierarchyTree = null;
                        foreach (HierarchyLevel levelInfo in hierarchyLevelList)
                        {
                            string stmt = "";
                            List<SQLFieldInfo> sqlFields = null;
                            // A Folder level addresses its own row, so its key chain starts at
                            // itself; any other level addresses the folder above it, so the chain
                            // starts at the parent.
                            if (levelInfo.LevelType == LevelType.Folder)
                            {
                                sqlFields = BuildLevelFieldList(levelInfo, out stmt);
                            }
                            else
                            {
                                sqlFields = BuildLevelFieldList(levelInfo.ParentLevel, out stmt);
                            }

                            sqlStatement.Parameters.Clear();

                            // The raw key values are converted to the repository's typed keys, and
                            // the resulting clause adds its parameters to the shared command,
                            // aliased by the level name.
                            List<NameValueEx> primaryKeysEx = GetTypedPrimaryKeyValuesForRepository(levelInfo.Repository, primaryKeys);
                            string sqlClause = levelInfo.Repository.GetPrimaryKeySQLClause(sqlStatement, primaryKeysEx, levelInfo.LevelName);
                            // The statement is put together as SELECT, key select list, FROM, the
                            // level's join tables and join condition, then any master-data join,
                            // WHERE with the key clause and, optionally, AND with the level
                            // condition.
                            sqlStatement.CommandText = Module.HierarchyModule.FullTextRebuild.SELECT_STMT + stmt + 
                                Module.HierarchyModule.FullTextRebuild.FROM_STMT + levelInfo.InnerJoinTables + levelInfo.InnerJoinCondition;

                            if (levelInfo.LevelType == LevelType.MasterData)
                            {
                                // A MasterData level also joins its own table to the parent level
                                // through the parent's first primary key and the level's foreign
                                // key column.
                                sqlStatement.CommandText += string.Format(Module.HierarchyModule.MasterData.URI_HIERARCHY_LEVEL_JOIN,
                                    levelInfo.Repository.fullTableName, levelInfo.LevelName, levelInfo.ParentLevel.LevelName, 
                                    levelInfo.ParentLevel.Repository.FirstPrimaryKey.ColumnName, levelInfo.ForeignKey);
                            }

                            sqlStatement.CommandText = sqlStatement.CommandText + Module.HierarchyModule.FullTextRebuild.WHERE_STMT + sqlClause;

                            // Build whereCondition
                            if (!string.IsNullOrEmpty(levelInfo.WhereCondition))
                            {
                                sqlStatement.CommandText = sqlStatement.CommandText + Module.HierarchyModule.FullTextRebuild.AND_STMT + levelInfo.WhereCondition;
                            }

                            // levelUris collects this level's matches so that archive EIDs can be
                            // set on them before they are added to the result.
                            bool bFoundSomething = false;
                            List<ItemURI> levelUris = new List<ItemURI>();

                            using (IDataReader rd = sqlStatement.ExecuteReader())
                            {
                                while (rd.Read())
                                {
                                    bFoundSomething = true;
                                    // Each row gets a fresh URI, so one level query can yield
                                    // several URIs when the key matches several rows.
                                    uri = new ItemURI(hierarchy.HierarchyID);
                                    int lastLevelId = 0;
                                    NameValueStringList pks = new NameValueStringList();
                                    foreach (SQLFieldInfo sqlField in sqlFields)
                                    {
                                        // sqlFields is ordered root first and grouped by level, so
                                        // a change of LevelId closes the previous level's key
                                        // group and adds it as a child. For example, fields with
                                        // level IDs 1,1,2 give a child for level 1 with two keys,
                                        // then one for level 2.
                                        if (0 != lastLevelId && lastLevelId != sqlField.LevelId)
                                        {
                                            // add the last primary keys to the hierarchy 
                                            hierarchyTree = uri.Hierarchy.AddChild(lastLevelId, pks);

                                            // go on with the others
                                            pks = new NameValueStringList();
                                        }
                                        lastLevelId = sqlField.LevelId;
                                        // Values are read by their select-list Index and not by
                                        // loop position, and a null value becomes an empty string.
                                        pks.Add(new NameValueString(sqlField.ColumnName, rd.ConvertValue<string>(sqlField.Index, "")));
                                    }

                                    // add the last primary keys to the hierarchy 
                                    hierarchyTree = uri.Hierarchy.AddChild(lastLevelId, pks);
                                    levelUris.Add(uri);
                                }
                            }
                            // A new uri is created for every row read, and each one is added once.
                            if (bFoundSomething)
                            {
                                // Only table-document and process-document archive repositories
                                // get an EID. It is built from the archive location, the
                                // repository's archive and unit IDs, and the first passed key
                                // value, so primaryKeys must have at least one entry.
                                if ((rep.repositoryObjectType == RepositoryObjectType.ArchiveObjectTableDoc) ||
                                    (rep.repositoryObjectType == RepositoryObjectType.ArchiveObjectProcessDoc))
                                {
                                    foreach (ItemURI rowUri in levelUris)
                                        rowUri.Eid = new EID(archive.Location, rep.archiveID, (short)rep.archiveUnitID,
                                        primaryKeys[0].Value.ToString());
                                }
                                uris.AddRange(levelUris);
                            }
                        }
                    }
                }
            }
            // With throwWhenNotFound, an empty result raises an exception whose message has all
            // key values joined together and the description table name for table documents, or
            // the main table name otherwise.
            if (throwWhenNotFound && uris.Count == 0)
            {
                string strValues = string.Empty;
                foreach (NameValue nv in primaryKeys)
                {
                    strValues += nv.ToString();
                }
                throw new ApplicationException(string.Format(PackedStringTable.ReadString(49969), strValues, (rep.repositoryObjectType == RepositoryObjectType.ArchiveObjectTableDoc) ? rep.fullDescTableName : rep.fullTableName));
            }
            return uris;
        }

        #endregion

        #region TryCollectForeignKeys

        /// <summary>
        /// Returns true when any site, main-detail or archive-object hierarchy has a level for the
        /// repository, even if no level has a foreign key; the map holds only levels with a
        /// non-empty foreign key.
        /// </summary>
        private bool TryCollectForeignKeys(int repositoryId, out Dictionary<int, string> dictLevelIdFKeyName, out int archiveHierarchyId)
        {
            dictLevelIdFKeyName = new Dictionary<int, string>();
            archiveHierarchyId = 0;

            List<Hierarchy> hierarchyList = GetHierarchiesByType(HierarchyType.Site);
            hierarchyList.AddRange(GetHierarchiesByType(HierarchyType.MainDetail));
            // Unlike GetURIsforObject, archive-object hierarchies are included here, because they
            // are the only source for archiveHierarchyId.
            hierarchyList.AddRange(GetHierarchiesByType(HierarchyType.ArchiveObject));

            bool bFound = false;
            foreach (Hierarchy hierarchy in hierarchyList)
            {
                List<HierarchyLevel> hierarchyLevelList = GetHierarchyLevelsByRepId(hierarchy.HierarchyID, repositoryId);
                foreach (HierarchyLevel levelInfo in hierarchyLevelList)
                {
                    bFound = true;
                    if (!string.IsNullOrEmpty(levelInfo.ForeignKey))
                    {
                        // Dictionary.Add throws ArgumentException if the same LevelID turns up
                        // twice across the hierarchies.
                        dictLevelIdFKeyName.Add(levelInfo.LevelID, levelInfo.ForeignKey);
                        if (hierarchy.HierarchyType == HierarchyType.ArchiveObject)
                        {
                            // When several archive-object hierarchies have foreign key levels, the
                            // last one read wins; the value stays 0 when there are none.
                            archiveHierarchyId = hierarchy.HierarchyID;
                        }
                    }
                }
            }

            return bFound;
        }

        #endregion        

        #region BuildFulltextSql

        private string BuildFulltextSql(HierarchyCommon.Repository rep, FulltextTrigger.FtRequestSource eFtRequestSource, bool bPluginAware, string paramPrefix, 
                                bool bParamsAreNames, Dictionary<int, string> dictLevelIdFKeyName, bool bUseSearchContext)
        {
            string stmt = string.Empty;
            string levelStmt = "";
            // && binds inside the parentheses, so this is true for ArchiveUnit, or for PermTable
            // on a table-document repository, and in both cases only when bPluginAware is false.
            bool bUseDescUriCursor = (eFtRequestSource == FulltextTrigger.FtRequestSource.ArchiveUnit ||
                                      eFtRequestSource == FulltextTrigger.FtRequestSource.PermTable && rep.repositoryObjectType == RepositoryObjectType.ArchiveObjectTableDoc) && !bPluginAware;
            //
            // Sites
            //
            List<Hierarchy> hierarchyList = GetHierarchiesByType(HierarchyType.Site);
            foreach (Hierarchy hierarchy in hierarchyList)
            {
                List<HierarchyLevel> hierarchyLevelList = GetHierarchyLevelsByRepId(hierarchy.HierarchyID, rep.repositoryID);
                if (hierarchyLevelList.Count == 0)
                    continue;

                // itemUri is built but nothing later in the loop reads it.
                ItemURI itemUri = new ItemURI(hierarchy.HierarchyID);
                foreach (HierarchyLevel levelInfo in hierarchyLevelList)
                {
                    string uriSql = "";
                    // Build UriSql
                    HierarchyLevel currentLevel = levelInfo;
                    if (levelInfo.LevelType == LevelType.Folder)
                    {
                        // bUseDescUriCursor is passed as BuildUriConditionSql's plugin flag, so
                        // the descriptor-cursor case gets the URI_WITHOUT_PLUGIN tail.
                        uriSql = BuildUriConditionSql(currentLevel, bUseDescUriCursor, eFtRequestSource, paramPrefix);
                    }
                    else
                    {
                        uriSql = BuildUriConditionSql(currentLevel.ParentLevel, bUseDescUriCursor, eFtRequestSource, paramPrefix);
                    }

                    string whereClause = "";

                    if (eFtRequestSource == FulltextTrigger.FtRequestSource.PermTreeMasterView)
                    {
                        // For PermTreeMasterView, FROM, WHERE and key matching work on the parent
                        // level, while the URI expression above still comes from levelInfo.
                        currentLevel = levelInfo.ParentLevel;
                    }
                    
                    levelStmt = Module.HierarchyModule.FullTextRebuild.SELECT_STMT + uriSql;
                    // A PermTreeMasterView statement for a first-level node has no FROM part,
                    // because its key values come only from request parameters.
                    if (eFtRequestSource != FulltextTrigger.FtRequestSource.PermTreeMasterView || levelInfo.Level > 1)
                    {
                        levelStmt = levelStmt + Module.HierarchyModule.FullTextRebuild.FROM_STMT + currentLevel.InnerJoinTables + currentLevel.InnerJoinCondition;
                    }

                    if (levelInfo.Level == 1)
                    {
                        // A recursive first-level node in PermTreeMasterView also gets the
                        // recursive join appended.
                        if (levelInfo.Recursive && eFtRequestSource == FulltextTrigger.FtRequestSource.PermTreeMasterView)
                            levelStmt += Module.HierarchyModule.BasicHierarchy.RECURSIVE_JOIN;
                    }

                    // Build whereCondition
                    if (!string.IsNullOrEmpty(currentLevel.WhereCondition))
                    {
                        whereClause = currentLevel.WhereCondition;
                    }

                    // For link tables the filter is an existence check on the parent level, using
                    // TOP 1 on SQL Server or ROWNUM on Oracle. It is joined with AND only when a
                    // level WHERE condition is already there.
                    if (eFtRequestSource == FulltextTrigger.FtRequestSource.LinkTable)
                    {
                        // For link tables the existence check is written against the parent
                        // level's name and first primary key. The row limit uses ROWNUM on Oracle
                        // and TOP 1 elsewhere.
                        currentLevel = levelInfo.ParentLevel;

                        // whereClause above was filled from levelInfo's condition, so AND is
                        // added only when that condition is present.
                        if (!string.IsNullOrEmpty(whereClause))
                        {
                            whereClause += Module.HierarchyModule.FullTextRebuild.AND_STMT;
                        }

                        whereClause += string.Format(Module.HierarchyModule.Notification.URI_HIERARCHY_LEVEL_EXISTS,
                            currentLevel.LevelName, currentLevel.Repository.FirstPrimaryKey.ColumnName, (ConfigurationFileManager.NorneniaDbType.IsOracle() ? Module.HierarchyModule.Notification.ROWNUM : Module.HierarchyModule.Notification.TOP1));
                    }
                    else
                    {
                        if (currentLevel.LevelType == LevelType.MasterData)
                        {
                            // The master-data join is added only for ArchiveUnit and PermTable
                            // sources, not for PermTreeMasterView.
                            if (eFtRequestSource == FulltextTrigger.FtRequestSource.ArchiveUnit || eFtRequestSource == FulltextTrigger.FtRequestSource.PermTable)
                            {
                                levelStmt += string.Format(Module.HierarchyModule.MasterData.URI_HIERARCHY_LEVEL_JOIN,
                                    currentLevel.Repository.fullTableName, currentLevel.LevelName, currentLevel.ParentLevel.LevelName,
                                    currentLevel.ParentLevel.Repository.FirstPrimaryKey.ColumnName, currentLevel.ForeignKey);
                            }
                        }

                        int pkIndex = 0;
                        // The same level-1 PermTreeMasterView exception as for FROM applies here:
                        // no key conditions are added when there is no table to filter.
                        if (eFtRequestSource != FulltextTrigger.FtRequestSource.PermTreeMasterView || levelInfo.Level > 1)
                        {
                            foreach (RepositoryField repFld in currentLevel.Repository.PrimaryKeys)
                            {
                                pkIndex++;
                                string columnName = "";
                                if (eFtRequestSource == FulltextTrigger.FtRequestSource.PermTreeMasterView)
                                {
                                    // The parameter is named after the foreign key recorded for
                                    // levelInfo, so dictLevelIdFKeyName must hold an entry for
                                    // that level ID or the indexer throws KeyNotFoundException.
                                    columnName = string.Format(Module.HierarchyModule.FullTextRebuild.REQUEST_COLUMN,
                                        DBUtility.ParameterPrefix, ConfigurationFileManager.IsOracle ? paramPrefix + DBUtility.ColumnSeparator : "", dictLevelIdFKeyName[levelInfo.LevelID]);
                                    // The first key is joined with AND only when the level has a
                                    // WHERE condition; every later key uses a connector from the
                                    // packed string table.
                                    whereClause += string.Format(Module.HierarchyModule.MasterData.URI_HIERARCHY_LEVEL_PK_MD,
                                            (pkIndex == 1 ? (string.IsNullOrEmpty(currentLevel.WhereCondition) ? "" : Module.HierarchyModule.FullTextRebuild.AND_STMT) : PackedStringTable.ReadString(50272)),
                                            currentLevel.LevelName, repFld.ColumnName, columnName);
                                }
                                else
                                {
                                    // Other sources build a parameter name from the prefix, plus
                                    // paramPrefix and the column separator on Oracle only, plus
                                    // the key column name, and match it against levelInfo's
                                    // aliased column.
                                    columnName = string.Format(PackedStringTable.ReadString(50279),
                                        DBUtility.ParameterPrefix, ConfigurationFileManager.IsOracle ? paramPrefix : "", ConfigurationFileManager.IsOracle ? DBUtility.ColumnSeparator : "", repFld.ColumnName);
                                    whereClause += string.Format(Module.HierarchyModule.MasterData.URI_HIERARCHY_LEVEL_PK_MD,
                                            (pkIndex == 1 ? (string.IsNullOrEmpty(currentLevel.WhereCondition) ? "" : Module.HierarchyModule.FullTextRebuild.AND_STMT) : PackedStringTable.ReadString(50272)),
                                            levelInfo.LevelName, repFld.ColumnName, columnName);
                                }
                            }
                        }
                    }
                    if (!string.IsNullOrEmpty(whereClause))
                    {
                        levelStmt = levelStmt + Module.HierarchyModule.FullTextRebuild.WHERE_STMT + whereClause;
                    }

                    // Rubric sites in PermTreeMasterView append a left join after the WHERE
                    // clause, but only when the parent level used here is at level 1.
                    if (hierarchy.SiteType == HierarchySiteType.Rubric && eFtRequestSource == FulltextTrigger.FtRequestSource.PermTreeMasterView)
                    {
                        if (currentLevel.Level == 1)
                        {
                            levelStmt += Module.HierarchyModule.Rubric.LEFT_JOIN;
                        }
                    }

                    if (bUseDescUriCursor)
                    {
                        // The suffix keeps cursor parameters separate per level: level ID 36 gives
                        // "36", with RESULT_FLD_SUFFIX added when the parameters are names.
                        string paramSuffix = levelInfo.LevelID.ToString() + (bParamsAreNames ? Module.HierarchyModule.FullTextRebuild.RESULT_FLD_SUFFIX : "");
                        stmt += FulltextTrigger.GetDescUriCursorSql(levelStmt, hierarchy.HierarchyID, paramSuffix, bUseSearchContext, levelInfo.Level);
                    }
                    else
                    {
                        if (ConfigurationFileManager.IsOracle)
                        {
                            // Oracle puts the URI variable in front of its insert statement, while
                            // the other database type wraps the variable between its insert prefix
                            // and its VALUES part.
                            stmt = stmt + FulltextTrigger.UriVariable + Module.HierarchyModule.Oracle.URI_INSERT_INTO_FT_REQUEST;
                        }
                        else
                        {
                            stmt = stmt + Module.HierarchyModule.MicroSoft.URI_INSERT_INTO_FT_REQUEST + FulltextTrigger.UriVariable + Module.HierarchyModule.MicroSoft.URI_INSERT_INTO_FT_REQUEST_VALUES;
                        }
                        stmt = stmt + levelStmt + Module.HierarchyModule.FullTextRebuild.INSERT_INTO_FT_REQUEST;
                        // The insert flag is true for ArchiveUnit and LinkTable sources. The
                        // statements for all levels of all site hierarchies are joined into one
                        // script, which is empty when nothing matches.
                        stmt += FulltextTrigger.GetInsertFTRequestSQL(hierarchy.HierarchyID, eFtRequestSource == FulltextTrigger.FtRequestSource.ArchiveUnit
                                                                      || eFtRequestSource == FulltextTrigger.FtRequestSource.LinkTable, bUseSearchContext, levelInfo.Level);
                    }
                }
            }
            return stmt;
        }

        #endregion

        #region GetNamedItemUri


        /// <summary>
        /// Get the ItemUri as a NamedItemUri. i.e. where ItemUri has the form hi:099/lv:036/fΧ:4711
        /// the NamedItemUri will replace the primary key values of each level by the values stored in the database(PAMMI:30183), 
        /// so the result is hP:PAMMI:30183/hi:099/lv:036/fΧ:4711
        /// </summary>
        /// <param name="currentUser">The user for whom this method is invoked</param>
        /// <param name="itemUri">the ItemUri.</param>
        /// <returns> NamedItemUri for the already existing ItemUri.</returns>
        public NamedItemURI GetNamedItemUri(NorneniaUser currentUser, ItemURI itemUri, NorneniaDBConnection connection, IDbTransaction tran)
        {
            string uriStmt = "";
            // Desk, workflow and search-form URIs have no folder levels, so they are returned with
            // an empty named path.
            if (itemUri.IsDesk || itemUri.IsWorkflow || itemUri.IsSearchForm)
            {
                return new NamedItemURI(itemUri.Url, uriStmt);
            }

            // Levels are read from the end of the list, and the last entry is paired with URI
            // level 1, the next to last with level 2, and so on.
            HierarchyLevelList levelList = GetAllFolderHierarchyLevels(itemUri.HierarchyID, null, null);
            string levelValue = "";
            using (NorneniaDBCommand cmd = connection.CreateCommand(tran))
            {
                int i = 0;
                for (int j = levelList.Count - 1; j >= 0; j--)
                {
                    i++;
                    // Stops once every level present in the URI has been resolved, so a shorter
                    // URI uses only the matching tail of the level list.
                    if (i > itemUri.GetLevelCount()) break;
                    HierarchyLevel hl = levelList[j];

                    // Each partial URI up to level i supplies the typed key values for that
                    // level's lookup.
                    string partUri = itemUri.GetUri(i);
                    ItemURI iuri = new ItemURI(partUri);

                    HierarchyCommon.Repository repository = GetRepository(hl.RepositoryID, false);

                    cmd.Parameters.Clear();
                    // The query selects the level's node caption column from its full table, with
                    // one equality condition added per primary key.
                    cmd.CommandText = string.Format(Module.HierarchyModule.GetNamedItemUriSql.SQL_STMT, hl.ResultFormat.NodeCaptionColumnname, hl.FullTableName);

                    List<NameValueEx> pkValues = GetTypedPrimaryKeyValuesForUri(iuri, false, true, false);
                    int pkIndex = 0;
                    foreach (NameValueEx pk in pkValues)
                    {
                        pkIndex++;
                        // String keys also pass their data length when the parameter is created;
                        // other keys pass only name, type and value.
                        cmd.CommandText = cmd.CommandText + string.Format(Module.HierarchyModule.GetNamedItemUriSql.WHERE_STMT, (pkIndex == 1 ? "" : Module.HierarchyModule.GetNamedItemUriSql.AND_STMT), pk.Name, (pk.IsString == false) ? cmd.AddParameterIn(pk.Name, pk.DbType, pk.Value) : cmd.AddParameterIn(pk.Name, pk.DbType, pk.Value, pk.DataLength));
                    }
                    // null means no row matched and raises an exception; a DBNull caption yields
                    // an empty segment.
                    object o = cmd.ExecuteScalar();
                    if (o != null)
                    {
                        if (o != System.DBNull.Value)
                            levelValue = o.ToString();
                        else
                            levelValue = "";
                        // Segments are joined with the folder separator, so captions "A" then "B"
                        // give "A", the separator, then "B".
                        uriStmt += (i == 1 ? "" : Module.HierarchyModule.GetNamedItemUriSql.FOLDER_SEPARATOR) + levelValue;
                    }
                    else
                    {
                        throw new ApplicationException(PackedStringTable.ReadString(50399));
                    }
                }
            }

            return new NamedItemURI(itemUri.Url, uriStmt);
        }

        /// <summary>
        /// This overload opens its own connection from the configuration and disposes of it after
        /// the lookup, with no transaction.
        /// </summary>
        public NamedItemURI GetNamedItemUri(NorneniaUser currentUser, ItemURI itemUri)
        {
            if (itemUri.IsDesk || itemUri.IsWorkflow || itemUri.IsSearchForm)
            {
                return new NamedItemURI(itemUri.Url, ""); ;
            }

            using (NorneniaDBConnection connection = ConfigurationFileManager.NorneniaDbConnection)
            {
                return GetNamedItemUri(currentUser, itemUri, connection, null);
            }
        }

        #endregion

        /// <summary>
        /// The string URI is first resolved to the item it links to, then passed on with both extra
        /// flags set to false.
        /// </summary>
        public List<string> GetBreadcrumbItems(NorneniaUser currentUser, string uri, NorneniaDBConnection connection, IDbTransaction tran)
        {
            //get Url of linked item
            ItemURI itemUri = new ItemURI(uri).GetLinkedItemUri();
            return GetBreadcrumbItems(currentUser, itemUri, connection, tran, false, false);
        }

        #endregion

    }
}
