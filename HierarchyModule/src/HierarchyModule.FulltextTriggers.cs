/*
 * Builds breadcrumb captions for a hierarchy item by querying each level's table with the item's
 * primary-key values. It also creates or removes fulltext triggers for the folder,
 * document-reference and view repositories returned by a repository query. The breadcrumb path
 * walks the hierarchy levels from the root down on one reused command, and can add the caption of
 * the document found by EID. The trigger path installs a helper database function and reads
 * repository rows on one connection while it runs stored procedure and function calls on a second.
 * It hands each table to ApplyFulltextTriggers with a suffix and request source chosen by
 * repository type, skips pairs already recorded in a set of "table|site" keys, and drops the
 * helper function at the end.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Nornenia;
using Nornenia.DB;
using Nornenia.Archive;
using Nornenia.Archive.Common;
using log4net;

using inPoint.Common;
using Nornenia.API;
using Nornenia.Archive.API;
using static Nornenia.DB.DBAccess;
using static Nornenia.NorneniaStopWatch;
using AppCore;

namespace HierarchyModule
{
    public partial class HierarchyModule : MarshalByRefObject, workplace.IModuleModel
    {
        /// <summary>
        /// Get the seprate columns of the hierarchy row, returns
        ///   Repository captions:names up to the level specified by levelCnt
        ///   item caption
        ///   file caption
        /// </summary>
        /// <param name="currentUser">The current user.</param>
        /// <param name="itemUri">Representation of the hierarchy row</param>
        /// <param name="connection">The connection.</param>
        /// <param name="tran">The tran.</param>
        /// <param name="includedDocument">if set to <c>true</c> [included document].</param>
        /// <returns></returns>
        public List<string> GetBreadcrumbItems(NorneniaUser currentUser, ItemURI itemUri, NorneniaDBConnection connection, IDbTransaction tran, bool ignoreNotFound, bool includedDocument)
        {
            // Captions are appended in root-to-leaf order, one per level reached, plus an optional
            // document caption. With ignoreNotFound, a trailing null marks where the lookup
            // stopped.
            List<string> listOfPaths = new List<string>();

            // An unknown hierarchy ID is not covered by ignoreNotFound: the else branch below
            // always throws.
            if (GetHierarchy(itemUri.HierarchyID) != null)
            {
                var hierarchyLevels = GetAllFolderHierarchyLevels(itemUri.HierarchyID, null, null);

                // Declared outside the loop so that afterwards it holds the deepest level
                // processed; its DocumentLevel supplies the caption column for the document query.
                HierarchyLevel hierarchyLevel = null;
                var caption = "";

                // One command is reused for every level and for the document query. Parameters are
                // cleared before each reuse so names from a previous level do not carry into the
                // next statement.
                using (NorneniaDBCommand sqlCmd = connection.CreateCommand(tran))
                {
                    int currentLevel = 0;
                    // Levels are read from the last index to the first, so the last entry counts
                    // as level 1. Example: with three levels and a URI level count of 2, i=2 is
                    // level 1 and i=1 is level 2; at i=0 currentLevel 3 exceeds 2, so the loop
                    // breaks with two captions.
                    for (int i = hierarchyLevels.Count - 1; i >= 0; --i)
                    {
                        ++currentLevel;
                        if (currentLevel > itemUri.GetLevelCount()) { break; }

                        hierarchyLevel = hierarchyLevels[i];
                        // The URI cut to the current level identifies the ancestor row whose
                        // caption is wanted at this step.
                        string uriForHierarchyLevel = itemUri.GetUri(currentLevel);
                        ItemURI itemUriForLevel = new ItemURI(uriForHierarchyLevel);

                        sqlCmd.Parameters.Clear();
                        // The caption column and table name come from hierarchy metadata and are
                        // written into the SQL text; key values are bound as parameters below.
                        sqlCmd.CommandText = string.Format("SELECT {0} FROM  {1} WHERE ", hierarchyLevel.ResultFormat.NodeCaptionColumnname, hierarchyLevel.FullTableName);
                        var valueList = GetTypedPrimaryKeyValuesForUri(itemUriForLevel, false, true, false);

                        int pk_num = 0;
                        foreach (NameValueEx valueItem in valueList)
                        {
                            // pk_num counts keys so that only the first condition omits the
                            // joining text read from the packed string table. With keys A and B
                            // the clause becomes "(A = p1)", then the joining text and "(B = p2)".
                            ++pk_num;
                            // String keys are bound with their declared length, other types
                            // without one.
                            string paramName = valueItem.IsString
                                ? sqlCmd.AddParameterIn(valueItem.Name, valueItem.DbType, valueItem.Value, valueItem.DataLength)
                                : sqlCmd.AddParameterIn(valueItem.Name, valueItem.DbType, valueItem.Value);
                            sqlCmd.CommandText = sqlCmd.CommandText + string.Format(" {0}({1} = {2}) ", (pk_num == 1) ? "" : PackedStringTable.ReadString(6302), valueItem.Name, paramName);
                        }

                        // ExecuteScalar takes the first column of the first row; null means no row
                        // matched the keys.
                        var caption_obj = sqlCmd.ExecuteScalar();
                        if (caption_obj != null)
                        {
                            // ConvertValue turns the value into a string, with string.Empty as the
                            // fallback.
                            caption = Nornenia.DB.DBAccess.ConvertValue(caption_obj, string.Empty);
                            listOfPaths.Add(caption);
                        }
                        else
                        {
                            // With ignoreNotFound the walk stops at the first missing level
                            // instead of failing; deeper levels and the document caption are not
                            // looked up.
                            if (ignoreNotFound)
                            {
                                listOfPaths.Add(null);
                                return listOfPaths;
                            }
                            else
                            {
                                throw new ApplicationException($"Hierarchy breadcrimbs: no label found for itemuri {itemUri}");
                            }
                        }

                    }

                    // The document caption is added only when requested and when the URI carries
                    // an EID; otherwise the list ends with the last level's caption.
                    if (includedDocument)
                    {
                        if (itemUri.HasEid)
                        {
                            var hierarchyLevelDocument = hierarchyLevel.DocumentLevel;
                            // Resolves the repository that holds this EID; its descriptive table
                            // is queried by the EID's DocID, bound as a 30-character ANSI string.
                            var repository = GetDocumentRepositoryCheckEid(itemUri, null);
                            sqlCmd.Parameters.Clear();
                            sqlCmd.CommandText = $"Select {hierarchyLevelDocument.ResultFormat.NodeCaptionColumnname} from {repository.fullDescTableName} where EID={sqlCmd.AddParameterIn("eid", DbType.AnsiString, itemUri.Eid.DocID, 30)}";
                            var docCaption_obj = sqlCmd.ExecuteScalar();
                            if (docCaption_obj != null)
                            {
                                caption = Nornenia.DB.DBAccess.ConvertValue(docCaption_obj, string.Empty);
                                listOfPaths.Add(caption);
                            }
                            else
                            { 
                                // Same not-found handling as for the levels: a trailing null and
                                // an early return, or an exception.
                                if (ignoreNotFound)
                                {
                                    listOfPaths.Add(null);
                                    return listOfPaths;
                                }
                                else
                                {
                                    throw new ApplicationException($"Hierarchy breadcrimbs: document not found for EID {itemUri.Eid}"); 
                                }
                            }

                        }
                    }
                }              
            }
            else
                throw new Exception($"Hierarchy breadcrimbs: hierarchy with ID {itemUri.HierarchyID} not found in itemUri {itemUri}");

            // Reached when every level up to the URI's level count, and the document if requested,
            // yielded a caption.
            return listOfPaths;
        }

        /// <summary>
        /// Gets the log.
        /// </summary>
        /// <value>
        /// The log.
        /// </value>
        public static ILog Log
        {
            // Returns the static logger, shared by all instances of the class.
            get { return log; }
        }

        /// <summary>
        /// Gets the log swatch.
        /// </summary>
        /// <value>
        /// The log swatch.
        /// </value>
        public static SwLog SwLog
        {
            get { return stopWatchLog; }
        }

        /// <summary>
        /// returns flag if instance is generated from Workplace module loader or generated separately
        /// for MvcWeb
        /// </summary>
        public static ModuleInitializedBy InitializedBy
        {
            get
            {
                // The value is static, so every instance reports the same initialization mode.
                return HierarchyModule.initializedBy;
            }
        }

        /// <summary>
        /// Writes the last index time for hierarchy hid through the configured connection and
        /// schema, without a transaction. The using block disposes the connection after the single
        /// update.
        /// </summary>
        public void SetIndexTime(int hid, System.DateTime lastIndexTime)
        {
            using (var pamconn = wpcommon.ConfigurationFileManager.NorneniaDbConnection)
            {
                dataAccess.UpdateLastIndexTime(pamconn, null, wpcommon.ConfigurationFileManager.NorneniaDbSchema, hid, lastIndexTime);
            }
        }

        /// <summary>
        /// A repositoryId above 0 limits the run to that repository; otherwise every row the
        /// repository query returns is processed. With create true, the create flag passed on is
        /// true only for rows whose fulltext level is 1.
        /// </summary>
        public void CreateOrDeleteFulltextTriggers(int repositoryId, bool create, bool audit)
        {
            // Declared outside the try so the catch can name the descriptive table and site of the
            // last row read when an error occurs.
            string rDescTableName = ""; string siteName = ""; 
            // The audit argument is replaced here by the configured Auditing setting before any
            // use.
            audit = wpcommon.ConfigurationFileManager.Auditing;
            try
            {
                string pkColumnExpression = "";
                string pkColumnName = "";
                string createFunctionSql = "";
                string dropFunctionSql = "";
                INorneniaArchive remoteArchive = NorneniaArchiveConnect.GetNorneniaArchiveAnonymous();
                // Holds the "table|site" and "table|securityTable" keys already handled, so
                // repositories that share tables lead to only one ApplyFulltextTriggers call per
                // pair.
                List<string> tableNamesDone = new List<string>();
                                
                // Only PostgreSQL and MSSQL get dialect-specific SQL; for any other database type
                // these strings stay empty.
                if (wpcommon.ConfigurationFileManager.NorneniaDbType == Nornenia.DB.DatabaseType.Postgresql)
                {
                    pkColumnName = "PK_ID";
                    pkColumnExpression = string.Format(PackedStringTable.ReadString(50711), pkColumnName);
                    // The PostgreSQL trigger function sets FT_REBUILD_TYPE to 0 for every
                    // repository whose PK_ID appears in T_OBJECT_QUEUE_FT with STATE above 0, and
                    // it returns null as the trigger result.
                    createFunctionSql = string.Format(@"  
                                                       CREATE OR REPLACE FUNCTION  {0}FTEXT_TRIGGER_INSERT()
                                                       RETURNS trigger language 'plpgsql' 
                                                       AS $$
                                                       BEGIN 
                                                       UPDATE {0}T_REPOSITORY SET FT_REBUILD_TYPE = 0 WHERE PK_ID IN( SELECT PK_ID from {0}T_OBJECT_QUEUE_FT WHERE STATE > 0); 
                                                       RETURN null; 
                                                       END 
                                                       $$;", wpcommon.ConfigurationFileManager.NorneniaDbSchemaDot);
                    // The empty argument list names the PostgreSQL function signature; the MSSQL
                    // statement below drops the function by name alone.
                    dropFunctionSql = string.Format("DROP FUNCTION IF EXISTS {0}FTEXT_TRIGGER_INSERT();", wpcommon.ConfigurationFileManager.NorneniaDbSchemaDot);
                }
                else if (wpcommon.ConfigurationFileManager.NorneniaDbType == Nornenia.DB.DatabaseType.MSSql)
                {
                    pkColumnName = "PK_ID";
                    pkColumnExpression = string.Format(PackedStringTable.ReadString(50961), pkColumnName);
                    createFunctionSql = string.Format(PackedStringTable.ReadString(51064), wpcommon.ConfigurationFileManager.NorneniaDbSchemaDot);
                    dropFunctionSql = string.Format("DROP FUNCTION IF EXISTS {0}FTEXT_TRIGGER_INSERT;", wpcommon.ConfigurationFileManager.NorneniaDbSchemaDot);
                }

                // Two connections are needed because the repository reader keeps the first one
                // busy while the loop runs procedures and function calls on the second.
                using (NorneniaDBConnection norneniaDBConnection = wpcommon.ConfigurationFileManager.NorneniaDbConnection)
                using (NorneniaDBConnection norneniaDBConnection_2 = wpcommon.ConfigurationFileManager.NorneniaDbConnection)
                {
                    string repositoryFilter = "";
                    // Example: repositoryId 42 builds a filter from packed strings around "42".
                    // Zero or a negative value leaves the filter empty, so all rows returned by
                    // the query are processed.
                    if (repositoryId > 0)
                    {
                        repositoryFilter = PackedStringTable.ReadString(51378) + repositoryId.ToString() + PackedStringTable.ReadString(6302);
                    }
                    string queryRids = string.Format(PackedStringTable.ReadString(51417), wpcommon.ConfigurationFileManager.NorneniaDbSchemaDot, repositoryFilter);

                    using (NorneniaDBCommand sqlCmd = norneniaDBConnection.CreateCommand(null, queryRids))
                    using (NorneniaDBCommand sqlCmd_reenablePg = norneniaDBConnection_2.CreateCommand(null))
                    using (NorneniaDBCommand sqlCmd_disablePg = norneniaDBConnection_2.CreateCommand(null))
                    using (NorneniaDBCommand sqlCmd_triggerCheck = norneniaDBConnection_2.CreateCommand(null))
                    using (NorneniaDBCommand sqlCmd_dropPg = norneniaDBConnection_2.CreateCommand(null))
                    using (NorneniaDBCommand sqlCmd_createPg = norneniaDBConnection_2.CreateCommand(null, createFunctionSql))
                    using (NorneniaDBCommand sqlCmd_dropFunctionPg = norneniaDBConnection_2.CreateCommand(null, dropFunctionSql))
                    {
                        // The helper function is created before any trigger work, on the second
                        // connection. On PostgreSQL, CREATE OR REPLACE lets a repeated run replace
                        // an existing function.
                        sqlCmd_createPg.ExecuteNonQuery();

                        // SP_FTEXT_TRIGGER is set up once. Its first parameter is overwritten for
                        // each row, and its TABLE_NAME output supplies the fulltext table name.
                        sqlCmd_disablePg.CommandType = CommandType.StoredProcedure;
                        sqlCmd_disablePg.CommandText = wpcommon.ConfigurationFileManager.NorneniaDbSchemaDot + "SP_FTEXT_TRIGGER";
                        sqlCmd_disablePg.AddParameterIn("TYPE", DbType.Int32, 0);
                        sqlCmd_disablePg.AddParameterOut("TABLE_NAME", DbType.AnsiString, 255); 
                        sqlCmd_disablePg.AddParameterOut("SITE_NAME", DbType.AnsiString, 50);
                        sqlCmd_disablePg.AddParameterOut("fulltext_level", DbType.Int32);
                        
                        // Both function-call commands are built once, using the placeholder names
                        // returned by AddParameterIn and empty defaults. Later calls change only
                        // the values, looked up by parameter name.
                        sqlCmd_triggerCheck.CommandText = String.Format("select {0}CHECK_FTEXT_TRIGGER_EXISTS({1}, {2}, {3},{4},{5})", wpcommon.ConfigurationFileManager.NorneniaDbSchemaDot, sqlCmd_triggerCheck.AddParameterIn("R_DESCR_TAB_NAME", DbType.AnsiString, "", 255), sqlCmd_triggerCheck.AddParameterIn("R_FTEXT_TAB_NAME", DbType.AnsiString, "", 255), sqlCmd_triggerCheck.AddParameterIn("R_SECURITY_TABLE_NAME", DbType.AnsiString, "", 255), sqlCmd_triggerCheck.AddParameterIn("SITE_NAME", DbType.AnsiString, "", 50), sqlCmd_triggerCheck.AddParameterIn("FTEXT_TRIGGER_NAME", DbType.AnsiString, "", 255));

                        sqlCmd_dropPg.CommandText = String.Format("select {0}DROP_FTEXT_TRIGGER({1}, {2}, {3},{4},{5})", wpcommon.ConfigurationFileManager.NorneniaDbSchemaDot, sqlCmd_dropPg.AddParameterIn("R_DESCR_TAB_NAME", DbType.AnsiString, "", 255), sqlCmd_dropPg.AddParameterIn("R_FTEXT_TAB_NAME", DbType.AnsiString, "", 255), sqlCmd_dropPg.AddParameterIn("R_SECURITY_TABLE_NAME", DbType.AnsiString, "", 255), sqlCmd_dropPg.AddParameterIn("EIDSERIAL", DbType.Int32, 0), sqlCmd_dropPg.AddParameterIn("FTEXT_TRIGGER_NAME", DbType.AnsiString, "", 255));

                        // Columns are read by position: 9 repository id, 10 fulltext level, 1
                        // descriptive table, 2 site, 3 and 4 doc-ref descriptive table and site, 5
                        // the value passed to GetArchiveID, 6 EID archive type, 7 security table.
                        using (IDataReader dr = sqlCmd.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                int repo_id = Nornenia.DB.DBAccess.ConvertValue<int>(dr, 9);
                                
                                // Repository details come from a separate lookup for each row.
                                // Rows of any other object type are skipped entirely.
                                var repository_info = GetRepositoryFromDB(repo_id);

                                // process site/ftext names only for these cases
                                if (repository_info.repositoryObjectType == HierarchyCommon.RepositoryObjectType.ObjHierFolder ||
                                    repository_info.repositoryObjectType == HierarchyCommon.RepositoryObjectType.ObjHierDocRef ||
                                    repository_info.repositoryObjectType == HierarchyCommon.RepositoryObjectType.ObjHierView)
                                {
                                    int fulltextLevel = Nornenia.DB.DBAccess.ConvertValue<int>(dr, 10);
                                    // Example: create true with fulltext level 1 passes true;
                                    // create true with level 0 passes false, as does every row
                                    // when create is false.
                                    bool createSQL = create && fulltextLevel == 1;

                                    rDescTableName = Nornenia.DB.DBAccess.GetValue<string>(dr, 1);
                                    siteName = Nornenia.DB.DBAccess.GetValue<string>(dr, 2);
                                    string siteTableNamePrefix = repository_info.GetSiteTableNamePrefix();
                                    string typeSuffix = String.Empty;
                                    string docRefDescTableName = Nornenia.DB.DBAccess.GetValue<string>(dr, 3);
                                    string docRefSiteName = Nornenia.DB.DBAccess.GetValue<string>(dr, 4);
                                    // Index 0 is the parameter declared as TYPE; for this call it
                                    // carries the repository id.
                                    sqlCmd_disablePg.SetParamValue(0, repo_id);
                                    sqlCmd_disablePg.ExecuteNonQuery();

                                    // The output parameter is read only after the procedure has
                                    // run for this repository.
                                    string tableNameFt = sqlCmd_disablePg.GetParameterValue("TABLE_NAME");
                                    string securityTableName = Nornenia.DB.DBAccess.GetValue<string>(dr, 7);
                                    if (repository_info.repositoryObjectType == HierarchyCommon.RepositoryObjectType.ObjHierView ||
                                        repository_info.repositoryObjectType == HierarchyCommon.RepositoryObjectType.ObjHierDocRef)
                                    {
                                        // Builds the EID prefix from the remote archive location,
                                        // the archive ID looked up from column 5 and the archive
                                        // type from column 6. Only views and doc refs use it;
                                        // folders pass empty strings.
                                        short eidArchiveType = Nornenia.DB.DBAccess.ConvertValue<short>(dr, 6);
                                        short eidArchiveId = remoteArchive.GetArchiveID(Nornenia.DB.DBAccess.GetValue<string>(dr, 5));
                                        string eidShortPrefix = new EID(remoteArchive.Location, eidArchiveId, eidArchiveType).Prefix();
                                        // Views use WholeRepository and doc refs use ArchiveBlock.
                                        // The same value is passed twice: as the request source of
                                        // the main trigger and as the repository's trigger type.
                                        var fulltextTriggerType = ((repository_info.repositoryObjectType == HierarchyCommon.RepositoryObjectType.ObjHierView)? FulltextTrigger.FtRequestSource.WholeRepository: FulltextTrigger.FtRequestSource.ArchiveBlock);
                                        // The main descriptive table and site are handled once,
                                        // even when several view or doc-ref rows share them.
                                        if (!tableNamesDone.Contains(rDescTableName + "|" + siteName))
                                        {
                                            // main repository for view or doc ref
                                            if(repository_info.repositoryObjectType == HierarchyCommon.RepositoryObjectType.ObjHierDocRef)
                                            {
                                                // Doc refs take their suffix from the packed string
                                                // table; views use "_TU".
                                                typeSuffix = PackedStringTable.ReadString(387);
                                            }
                                            else
                                            {
                                                typeSuffix = "_TU";
                                            }
                                            ApplyFulltextTriggers(norneniaDBConnection_2, sqlCmd_reenablePg, sqlCmd_triggerCheck, sqlCmd_dropPg, rDescTableName, siteName, pkColumnExpression, eidShortPrefix, fulltextTriggerType, tableNameFt, createSQL, eidArchiveType, audit, repository_info, fulltextTriggerType, siteTableNamePrefix, typeSuffix);
                                            tableNamesDone.Add(rDescTableName + "|" + siteName);
                                        }
                                        if (repository_info.repositoryObjectType == HierarchyCommon.RepositoryObjectType.ObjHierDocRef)
                                        {
                                            // for Doc Ref create trigger also for the archive block (source)
                                            if (!tableNamesDone.Contains(docRefDescTableName + "|" + docRefSiteName))
                                            {
                                                typeSuffix = "_TU";
                                                // The doc ref's source descriptive table gets its
                                                // own trigger, with source ArchiveUnit and suffix
                                                // "_TU", while the repository-level type stays
                                                // ArchiveBlock.
                                                ApplyFulltextTriggers(norneniaDBConnection_2, sqlCmd_reenablePg, sqlCmd_triggerCheck, sqlCmd_dropPg, docRefDescTableName, docRefSiteName, pkColumnExpression, eidShortPrefix, FulltextTrigger.FtRequestSource.ArchiveUnit, tableNameFt, createSQL, eidArchiveType, audit, repository_info, fulltextTriggerType, siteTableNamePrefix, typeSuffix);
                                                tableNamesDone.Add(docRefDescTableName + "|" + docRefSiteName);
                                            }
                                        }

                                        // security repository - trigger for view or for DOCREF
                                        if (!String.IsNullOrEmpty(securityTableName))
                                        {
                                            // Keyed by descriptive table and security table, apart
                                            // from the site key, so each security trigger is
                                            // applied once per pair.
                                            if (!tableNamesDone.Contains(rDescTableName + "|" + securityTableName))
                                            {
                                                // The security trigger is applied only when the mode
                                                // is None with no ACL column, or when the mode is
                                                // Table. For any other combination, continue moves
                                                // to the next repository row without recording the
                                                // key.
                                                if (repository_info.SecurityMode != HierarchyCommon.RepositorySecurityMode.RepositorySecurityModeNone || repository_info.AclIdColumnExists)
                                                {
                                                    if (repository_info.SecurityMode != HierarchyCommon.RepositorySecurityMode.RepositorySecurityModeTable)
                                                    {
                                                        continue;
                                                    }
                                                }
                                                typeSuffix = "_VU";
                                                // Security triggers use source PermTable and suffix
                                                // "_VU", while the view's or doc ref's own type is
                                                // kept as the repository-level type.
                                                ApplyFulltextTriggers(norneniaDBConnection_2, sqlCmd_reenablePg, sqlCmd_triggerCheck, sqlCmd_dropPg, rDescTableName, securityTableName, pkColumnExpression, eidShortPrefix, FulltextTrigger.FtRequestSource.PermTable, tableNameFt, createSQL, eidArchiveType, audit, repository_info, fulltextTriggerType, siteTableNamePrefix, typeSuffix);
                                                tableNamesDone.Add(rDescTableName + "|" + securityTableName);
                                            }
                                        }
                                    }
                                    // Folder
                                    else if (repository_info.repositoryObjectType == HierarchyCommon.RepositoryObjectType.ObjHierFolder)
                                    {
                                        // For folders the key is added only after the security
                                        // step below, so on a first visit both this check and the
                                        // next one succeed.
                                        if (!tableNamesDone.Contains(rDescTableName + "|" + siteName))
                                        {
                                            // The suffix depends on whether the site equals a
                                            // value from the packed string table; otherwise it is
                                            // empty.
                                            if (siteName == PackedStringTable.ReadString(53574))
                                            {
                                                typeSuffix = PackedStringTable.ReadString(53605);
                                            }
                                            else
                                            {
                                                typeSuffix = "";
                                            }
                                            // Folder triggers pass no primary-key expression, no
                                            // EID prefix and archive type 0, and they use Folder
                                            // for both request sources.
                                            ApplyFulltextTriggers(norneniaDBConnection_2, sqlCmd_reenablePg, sqlCmd_triggerCheck, sqlCmd_dropPg, rDescTableName, siteName, "", "", FulltextTrigger.FtRequestSource.Folder, tableNameFt, createSQL, 0, audit, repository_info, FulltextTrigger.FtRequestSource.Folder, siteTableNamePrefix, typeSuffix);
                                        }

                                        // Folder - trigger for security
                                        if (!tableNamesDone.Contains(rDescTableName + "|" + siteName))
                                        {
                                            // Same condition as for views and doc refs, stated
                                            // positively: mode None without an ACL column, or mode
                                            // Table. An empty security table name skips the call,
                                            // but the key is still recorded.
                                            if (repository_info.SecurityMode == HierarchyCommon.RepositorySecurityMode.RepositorySecurityModeNone && !repository_info.AclIdColumnExists
                                                || repository_info.SecurityMode == HierarchyCommon.RepositorySecurityMode.RepositorySecurityModeTable)
                                            {
                                                // variant with security table
                                                if (!String.IsNullOrEmpty(securityTableName))
                                                {
                                                    typeSuffix = PackedStringTable.ReadString(53608);
                                                    ApplyFulltextTriggers(norneniaDBConnection_2, sqlCmd_reenablePg, sqlCmd_triggerCheck, sqlCmd_dropPg, rDescTableName, securityTableName, "", "", FulltextTrigger.FtRequestSource.PermTable, tableNameFt, createSQL, 0, audit, repository_info, FulltextTrigger.FtRequestSource.PermTable, siteTableNamePrefix, typeSuffix);
                                                }
                                            }
                                            tableNamesDone.Add(rDescTableName + "|" + siteName);
                                        }
                                    }
                                }                               
                            }
                        }

                        // Drops the helper function once the reader is exhausted. This step runs
                        // only when all rows were processed without an exception.
                        sqlCmd_dropFunctionPg.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including one from the helper function or the reader, is wrapped in
                // FulltextTriggerException. The message names the last table and site read, or
                // uses a bulk-failure text when no site was read yet, followed by ex.ToString()
                // with its stack trace.
                string msg = "";
                if (String.IsNullOrEmpty(siteName))
                {
                    msg = "Hromadna operace vytvoreni/smazani fultextovych triggeru se nezdarila: ";
                }
                else
                {
                    msg = $"Vytvoreni/smazani fultextoveho triggeru pro repository s R_DESCRIPTIVE_TABLE_NAME: {rDescTableName} a SITE_NAME = {siteName} se nezdarila: ";
                }
                throw new FulltextTriggerException(msg + ex.ToString());
            }
        }

        /// <summary>
        /// Binds the five named parameters of the CHECK_FTEXT_TRIGGER_EXISTS command prepared in
        /// CreateOrDeleteFulltextTriggers, then runs it with ExecuteNonQuery. The command must have
        /// been built with exactly these parameter names.
        /// </summary>
        private static void ExecuteTriggerCommand(NorneniaDBCommand sqlCmd_triggerCheck, string siteName, string triggerName, string rDescTableName, string rFtextTableName, string rSecurityFullTableName)
        {
            sqlCmd_triggerCheck.SetParamValue("R_DESCR_TAB_NAME", rDescTableName);
            sqlCmd_triggerCheck.SetParamValue("R_FTEXT_TAB_NAME", rFtextTableName);
            sqlCmd_triggerCheck.SetParamValue("R_SECURITY_TABLE_NAME", rSecurityFullTableName);
            sqlCmd_triggerCheck.SetParamValue("SITE_NAME", siteName);
            sqlCmd_triggerCheck.SetParamValue("FTEXT_TRIGGER_NAME", triggerName);
            sqlCmd_triggerCheck.ExecuteNonQuery();
        }

        /// <summary>
        /// Same pattern for the DROP_FTEXT_TRIGGER command, except that the fourth value is the EID
        /// serial, passed in its string form to the parameter declared as Int32.
        /// </summary>
        private static void ExecuteRepositoryTriggerCommand(NorneniaDBCommand sqlCmd_drop, short eidSerial, string triggerName, string rDescTableName, string rFtextTableName, string rSecurityFullTableName)
        {
            sqlCmd_drop.SetParamValue("R_DESCR_TAB_NAME", rDescTableName);
            sqlCmd_drop.SetParamValue("R_FTEXT_TAB_NAME", rFtextTableName);
            sqlCmd_drop.SetParamValue("R_SECURITY_TABLE_NAME", rSecurityFullTableName);
            sqlCmd_drop.SetParamValue("EIDSERIAL", eidSerial.ToString());
            sqlCmd_drop.SetParamValue("FTEXT_TRIGGER_NAME", triggerName);
            sqlCmd_drop.ExecuteNonQuery();
        }
    }
}
