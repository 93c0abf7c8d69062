/*
 * Writes fulltext index requests through stored procedures and builds default result formats for
 * hierarchy levels. It also empties a folder item by moving its child documents and folders into
 * the recycle bin while queuing index removals, deletes shares, and lists document locks within a
 * row limit. Methods that take an optional connection and transaction let a caller run them inside
 * a larger unit of work. ItemClearContents does this: it passes its own connection and transaction
 * to CreateItemFulltextRequest, InsertFTRequest and the counter updates, so everything commits
 * together at its end. Two static ids are read from the database on first use and then kept in
 * static fields.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Linq;
using inPoint.Fulltext;
using inPoint.Fulltext.API;
using log4net;
using Nornenia.Archive;
using Nornenia.Common;
using Nornenia.DB; using static Nornenia.DB.DBAccess;
using static Nornenia.NorneniaStopWatch;
using Nornenia.Security;
using WPCommon;
using HierarchyCommon;
using log4net.Core;
using Nornenia.API;
using Nornenia.API.Fulltext;
using SearchBoxCommon;
using RepositoryDB;
using System.Xml.Serialization;


namespace HierarchyModule
{
    public partial class HierarchyModule : MarshalByRefObject, workplace.IModuleModel
    {
        /// <summary>
        /// Queues one fulltext request for an item by calling the writeFtRequest procedure with the
        /// raw URL, the hierarchy id and level count parsed from it, the action and the
        /// existence-check flag. Any missing connection or transaction is created here. The method
        /// returns true whenever the procedure call does not throw, and exceptions reach the caller
        /// after cleanup.
        /// </summary>
        public bool CreateItemFulltextRequest(string uri, FtRequestActionType actionType, bool checkExistence, NorneniaDBConnection connection = null, IDbTransaction transaction = null)
        {
            // The URI is parsed before any connection is opened, and its HierarchyID and
            // GetLevelCount feed the procedure parameters below.
            ItemURI itemUri = new ItemURI(uri);

            NorneniaDBConnection connectionToUse = null;
            IDbTransaction transactionToUse = null;

            try
            {
                //creating a connection object or using the one provided as a method parameter
                if (connection == null)
                { connectionToUse = wpcommon.ConfigurationFileManager.NorneniaDbConnection; }
                else
                { connectionToUse = connection; }

                //creating a transaction object or using the one provided as a method parameter
                if (transaction == null)
                { transactionToUse = connectionToUse.BeginTransaction(); }
                else
                { transactionToUse = transaction; }

                // The command is bound to whichever transaction was chosen above, so with a
                // caller-supplied transaction the write becomes visible only when the caller
                // commits.
                using (NorneniaDBCommand cmd = connectionToUse.CreateCommand(transactionToUse))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandText = wpcommon.ConfigurationFileManager.NorneniaDbSchemaDot + "writeFtRequest";
                    cmd.AddParameterIn("@docURL", DbType.AnsiString, uri);
                    string paramHieId = cmd.AddParameterIn("@hie_id", DbType.Int32, itemUri.HierarchyID);
                    cmd.AddParameterIn("@action", DbType.Int32, (int)actionType);
                    string paramCheck = cmd.AddParameterIn("@check_if_exists", DbType.Boolean, checkExistence);
                    string paramLevelCount = cmd.AddParameterIn("@COUNT", DbType.Int32, itemUri.GetLevelCount()); 


                    int intRet = cmd.ExecuteNonQuery();

                    // The commit only happens when this method created the transaction itself.
                    // A caller-supplied transaction leaves commit and disposal to the caller.
                    if (transaction == null)
                    { transactionToUse.Commit(); }

                    return true;
                }
            }
            finally
            {
                // Only a transaction begun here is disposed. If an exception skipped the Commit
                // above, it is disposed without having been committed.
                if (transaction == null && transactionToUse != null)
                {
                    transactionToUse.Dispose(); transactionToUse = null;
                }
                // Only a connection taken from the configuration manager is closed here; a
                // caller's connection stays open so it can keep issuing commands in its own
                // transaction.
                if (connection == null)
                {
                    connectionToUse.Dispose(); connectionToUse = null;
                }
            }

        }

        /// <summary>
        /// Write FT request to local database
        /// </summary>
        /// <param name="modifyShare">Share uri's are converted to their master. required for indexserver</param>
        public void InsertFTRequest(ItemURI itemURI, bool modifyShare, IndexAction iAction, IndexActionData data, DBContext dBContext, int tenantId = -1)
        {
            // Unpacks the DBContext into its connection and transaction, so the request is written
            // inside the caller's unit of work.
            InsertFTRequest(itemURI, modifyShare, iAction, data, dBContext.Connection, dBContext.Transaction, tenantId);
        }

        /// <summary>
        /// Write FT request to local database
        /// </summary>
        /// <param name="modifyShare">Share uri's are converted to their master. required for indexserver</param>
        public void InsertFTRequest(ItemURI itemURI, bool modifyShare, IndexAction iAction, IndexActionData data = null, NorneniaDBConnection connection = null, IDbTransaction transaction = null, int tenantId = -1)
        {
            // When the URI is a share and modifyShare is false, a clone with the share removed is
            // written. The caller's ItemURI is not touched in that case. In every other case the
            // given URI is written as is.
            ItemURI itemUriToInsert;
            if (itemURI.IsShare && !modifyShare)
            {
                itemUriToInsert = itemURI.Clone();
                itemUriToInsert.RemoveShare();
            }
            else
            {
                itemUriToInsert = itemURI;
            }

            // A negative tenantId, including the default -1, is replaced by the tenant of the
            // URI's hierarchy. For example, -1 with HierarchyID 7 uses GetHierarchy(7).tenantId,
            // while 0 or any positive id is used unchanged.
            if (tenantId < 0)
                tenantId = GetHierarchy(itemURI.HierarchyID).tenantId;

            // The command runs on the connection and transaction held by this context; the
            // context's Commit is called after the procedure, and the context is disposed when the
            // block ends.
            using (var ctxL = wpcommon.ConfigurationFileManager.CreateOrShareConnection(connection, transaction))
            {
                using (NorneniaDBCommand cmd = ctxL.Connection.CreateCommand(ctxL.Transaction))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    // The v3 procedure is keyed by SimpleUrl and tenant id rather than hierarchy
                    // id; paramHieId here carries the tenant id.
                    cmd.CommandText = wpcommon.ConfigurationFileManager.NorneniaDbSchemaDot + "writeFtRequest_v3";
                    string paramDocURL = cmd.AddParameterIn("@docURL", DbType.AnsiString, itemUriToInsert.SimpleUrl);
                    string paramHieId = cmd.AddParameterIn("@tenantId", DbType.Int32, tenantId);
                    string paramAct = cmd.AddParameterIn("@action", DbType.Int32, (int)iAction);
                    // A null data argument, the default, is handed to ToJsonString as is.
                    string data2String = cmd.AddParameterIn("@data2", DbType.String, IndexActionData.ToJsonString(data));
                    // The reference time is taken in UTC at the moment the request is written.
                    string paramRefTime = cmd.AddParameterIn("@refTime", DbType.DateTime, DateTime.UtcNow);

                    int intRet = cmd.ExecuteNonQuery();
                    ctxL.Commit();
                }
            }

        }

        /// <summary>
        /// Looks up the level and its repository and uses the level's foreign key as join column
        /// only for levels above 1 (an empty string otherwise). The method then returns false.
        /// </summary>
        public bool CreateWebDavNameColumn(int hierarchyId, int levelId, bool isComputed = false, string computedExpression = "")
        {

            HierarchyLevel hLevel = this.GetHierarchyLevel(hierarchyId, levelId);
            Repository repository = this.GetRepository(hLevel.RepositoryID, false);;
            string fjoin = hLevel.Level > 1 ? hLevel.ForeignKey : "";

            return false;
        }


        /// <summary>
        /// For a LoadedFiles hierarchy only the root level's document level gets a format, and only
        /// if one exists. For every other hierarchy type each folder level gets one, plus its
        /// document level when present. Each format comes from BuildResultFormat and is stored by
        /// SaveResultFormat under the hierarchy id and that level's id.
        /// </summary>
        public void CreateDefaultResultFormat(int hierarchyId)
        {
            ResultFormat3 rf = null;

            HierarchyInfo hierInfo = this.GetHierarchy(hierarchyId);

            if (hierInfo.hierarchyType == HierarchyCommon.HierarchyType.LoadedFiles)
            {
                HierarchyLevel rootLevel = this.GetRootHierarchyLevel(hierarchyId);
                if (rootLevel.HasDocumentLevel == true)
                {
                    rf = BuildResultFormat(rootLevel.DocumentLevel);
                    int id = SaveResultFormat(hierarchyId, rootLevel.DocumentLevel.LevelID, rf);
                }
            }
            else
            {
                HierarchyLevelList folderLevels = this.GetAllFolderHierarchyLevels(hierarchyId);
                foreach (var folderLevel in folderLevels)
                {
                    rf = BuildResultFormat(folderLevel);
                    int id = SaveResultFormat(hierarchyId, folderLevel.LevelID, rf);
                    if (folderLevel.HasDocumentLevel == true)
                    {
                        rf = BuildResultFormat(folderLevel.DocumentLevel);
                        int id2 = SaveResultFormat(hierarchyId, folderLevel.DocumentLevel.LevelID, rf);
                    }
                }
            }
        }

        /// <summary>
        /// Throws ArgumentException when no repository field has this id. Otherwise the data layer
        /// returns the references and fills referencedLevelIds.
        /// </summary>
        public List<string> GetFieldLevelReferences(int repFieldId, out List<int> referencedLevelIds)
        {
            RepositoryField repField = Instance.GetRepositoryField(repFieldId);
            if (repField == null)
                throw new ArgumentException(string.Format("Repository field Id {0} not found in the database.", repFieldId));
            return dataAccess.GetFieldLevelReferences(repField, out referencedLevelIds);
        }

        /// <summary>
        /// Starts from the level's existing result format, or a new one when it has none. Display
        /// name, icons and both column lists are then reset, so any columns set earlier are
        /// replaced rather than merged.
        /// </summary>
        private ResultFormat3 BuildResultFormat(HierarchyLevel level)
        {
            ResultFormat3 rf = level.ResultFormat;
            if (rf == null)
                rf = new ResultFormat3();
            rf.displayName = level.Repository.repositoryName;
            rf.showMainIcon = false;
            rf.showMagnaTxtViewIcon = false;
            rf.GridColumns.Clear();
            rf.ItemColumns.Clear();
            // The tree node caption uses the DisplayLabel field when the repository's field list
            // contains it; otherwise it uses the column of the repository's first primary key.
            if (level.Repository.repositoryFieldList.Contains("DisplayLabel"))
            {
                rf.NodeCaptionColumnname = "DisplayLabel";
            }
            else
            {
                rf.NodeCaptionColumnname = level.Repository.FirstPrimaryKey.ColumnName;
            }
            foreach (RepositoryField rfield in level.Repository.repositoryFieldList)
            {
                ItemColumn3 itc = null;
                GridColumn3 rgc = null;
                // Each field yields one item column and one grid column, added in field order, so
                // GridColumns and ItemColumns keep equal length and matching positions.
                ResultFormat3.GetItemGridColumns(rfield, out itc, out rgc);
                rf.GridColumns.Add(rgc);
                rf.ItemColumns.Add(itc);
            }
            return rf;
        }


        /// <summary>
        /// Read from the database on first access and kept in the static optionalTenantId field, so
        /// later reads in the same process skip the query.
        /// </summary>
        public static int NorneniaWorldGroupId
        {
            get
            {
                if (!optionalTenantId.HasValue)
                    optionalTenantId = DataAccess.GetNorneniaWorldGroupId();
                return optionalTenantId.GetValueOrDefault();
            }
        }

        public static int FolderObjectTypeId
        {
            get
            {
                // Cached in the same way as NorneniaWorldGroupId: one database read per process.
                if (!folderObjectTypeIdCache.HasValue)
                    folderObjectTypeIdCache = DataAccess.GetFolderObjectTypeId();
                return folderObjectTypeIdCache.GetValueOrDefault();
            }
        }

        #region workplace.IModuleModel Members(abgeleitet)

        /// <summary>
        /// These interface members do nothing: getkids and dependentmodules return null and logoff
        /// is empty, so callers must accept null results.
        /// </summary>
        public workplace.TreeNode.TreeNodeCollection getkids(Nornenia.API.NorneniaUserId norneniaUserId, string sessionId, string descid, string key)
        {
            return null;
        }

        public StringCollection dependentmodules()
        {
            return null;
        }

        public void logoff(Nornenia.API.NorneniaUserId norneniaUserId, string sessionId)
        {

        }

		#endregion

        /// <summary>
        /// A new resolver bound to this module is created for every call; the recursion and
        /// deleted-item flags are passed through unchanged.
        /// </summary>
        public List<EID> FindAllDocuments(ItemURI itemUri, bool recursiveSearch, bool excludeDeleted)
        {
            EidResolver resolver = new EidResolver(this);
            return resolver.GetEids(itemUri, recursiveSearch, excludeDeleted);
        }

        /// <summary>
        /// Clears all items from a level
        /// </summary>
        public void ItemClearContents(NorneniaUser pu, string textUri)
        {
            // The URI names the parent item whose children are cleared. It is built locally, so
            // the later rewriting of its Eid and primary keys never reaches the caller.
            ItemURI itemUri = new ItemURI(textUri);
            HierarchyLevel hLevel = GetHierarchyLevel(itemUri.HierarchyID, itemUri.LevelID);

            // All statements share this one connection to the repository's archive database and
            // one transaction. Nothing is committed unless the final Commit is reached, so counter
            // updates, recycle-bin rows and queued index requests are written together.
            using (NorneniaDBConnection norneniaDBConnection = wpcommon.ConfigurationFileManager.CreateDbConnection(hLevel.Repository.archiveID))
            using (IDbTransaction trans = norneniaDBConnection.BeginTransaction())
            {
                using (NorneniaDBCommand cmdSetFulltextTriggerState = DataAccess.CmdGetSetFtTriggerState(trans, norneniaDBConnection))
                using (NorneniaDBCommand cmdSelectFolderRecords = norneniaDBConnection.CreateCommand(trans))
                using (NorneniaDBCommand cmdSelectRecords = norneniaDBConnection.CreateCommand(trans))
                using (NorneniaDBCommand cmdInsertIntoRecycleBin = norneniaDBConnection.CreateCommand(trans))
                {
                    // The trigger state is switched to true for this user before any change and
                    // back to false just before the commit. The changes in between therefore run
                    // with the state on.
                    cmdSetFulltextTriggerState.SetParamValue("@userid", pu.Id.Value);
                    cmdSetFulltextTriggerState.SetParamValue("@state", true);
                    int numAffectedRecords0 = cmdSetFulltextTriggerState.ExecuteNonQuery();

                    // ClearDocumentForeignKey receives the document level, so it sets doccnt to 1
                    // on that level's table. ClearLevelForeignKey then sets foldercnt to 1 on the
                    // folder level's table.
                    if (hLevel.HasDocumentLevel)
                    {
                        ClearDocumentForeignKey(itemUri, hLevel.DocumentLevel, norneniaDBConnection, trans);
                    }

                    ClearLevelForeignKey(itemUri, hLevel, norneniaDBConnection, trans);

                    if (hLevel.HasDocumentLevel)
                    {
                        // Table and key column names are formatted into the SQL, while the folder
                        // id is passed as a parameter whose placeholder AddParameterIn returns.
                        // FirstPrimaryKeyAsString must parse as an Int32 or Convert.ToInt32
                        // throws.
                        cmdSelectRecords.CommandText = string.Format("SELECT eid FROM {0} WHERE {1}={2}", hLevel.DocumentLevel.FullTableName, hLevel.DocumentLevel.ForeignKey,
                            cmdSelectRecords.AddParameterIn(@"FOLDER_ID", DbType.Int32, Convert.ToInt32(itemUri.FirstPrimaryKeyAsString)));

                        // All eids are read first so the reader is closed before the loop runs
                        // further commands on the same connection.
                        List<string> eids = new List<string>();
                        using (IDataReader reader = cmdSelectRecords.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                string eid = ConvertValue<string>(reader, 0);
                                eids.Add(eid);
                            }
                        }

                        INorneniaArchive pa = wpcommon.NorneniaArchiveHelper.ConnectForUser(pu);
                        // One EID for the document repository's archive and unit is reused; only
                        // its DocID changes per document.
                        EID archiveEid = new EID(pa.Location, hLevel.DocumentLevel.Repository.archiveID, (short)hLevel.DocumentLevel.Repository.archiveUnitID);

                        foreach (string eid in eids)
                        {
                            // Eid is cleared so ShortUrl in the IntraFind request names the
                            // parent. It is then set to the document's EID for the ElasticSearch
                            // request and the recycle-bin row. Because archiveEid is the same
                            // object each time, the URI follows its DocID.
                            itemUri.Eid = null;
                            archiveEid.DocID = eid;

                            if (wpcommon.ConfigurationFileManager.IndexIntraFind)
                            {
                                StringCollection eidList = new StringCollection();
                                eidList.Add(archiveEid.ToString());
                                // IntraFind gets one UNLOAD request per document, each with a
                                // single-entry EID list, inside the shared transaction.
                                bool result76 = CreateDocumentFulltextRequest(eidList, itemUri.ShortUrl, FtRequestActionType.UNLOAD, false, norneniaDBConnection, trans);
                            }

                            // Do not delete documents in eFM.DocumentList; insert into RecycleBin instead
                            cmdInsertIntoRecycleBin.Parameters.Clear();

                            itemUri.Eid = archiveEid;

                            if (wpcommon.ConfigurationFileManager.IndexElasticSearch)
                            {
                                // With tenantId left at -1, every call looks the tenant up again
                                // via GetHierarchy for this URI's hierarchy.
                                InsertFTRequest(itemUri, false, IndexAction.delete, null, norneniaDBConnection, trans);
                            }

                            dataAccess.SetCmdInsertIntoRecycleBin(cmdInsertIntoRecycleBin, hLevel.Repository.owner, pu, itemUri);

                            cmdInsertIntoRecycleBin.ExecuteNonQuery();
                        }
                        // Reset so the folder pass below works on a URI without a document EID.
                        itemUri.Eid = null;
                    }

                    // Child folders are the rows of the folder level's table whose foreign key
                    // equals the parent's first primary key; their pkeys are read fully before any
                    // further command runs.
                    if (hLevel.HasFolderLevel)
                    {
                        cmdSelectFolderRecords.CommandText = string.Format("SELECT pkey FROM {0} WHERE {1}={2}", hLevel.FullTableName, hLevel.ForeignKey,
                            cmdSelectFolderRecords.AddParameterIn("@FOLDER_ID", DbType.Int32, Convert.ToInt32(itemUri.FirstPrimaryKeyAsString)));

                        List<int> folderIds = new List<int>();
                        ItemURI.HierarchyTree newHierarchyTree = itemUri.Hierarchy.AddChild(hLevel.FolderLevel.LevelID, "");

                        //now get the primary keys of all folders to delete
                        using (IDataReader reader = cmdSelectFolderRecords.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                int folderItemId = ConvertValue<int>(reader, 0);  //read the PK
                                folderIds.Add(folderItemId);
                            }
                        }

                        foreach (int folderItemId in folderIds)
                        {
                            // The primary keys are replaced by a single unnamed key holding the
                            // child folder's id, so the same URI object addresses each child in
                            // turn.
                            itemUri.PrimaryKeys.Clear();
                            itemUri.PrimaryKeys.Add(new NameValueString("", folderItemId.ToString()));

                            if (wpcommon.ConfigurationFileManager.IndexIntraFind)
                            {
                                // Both IntraFind requests share the caller's connection and
                                // transaction, so CreateItemFulltextRequest neither commits nor
                                // closes them. The second request passes a null EID list to unload
                                // the child folder's documents.
                                bool result = CreateItemFulltextRequest(itemUri.ToString(), FtRequestActionType.DELETE, false, norneniaDBConnection, trans);
                                // Delete all documents from IndexServer
                                bool result76 = CreateDocumentFulltextRequest(null, itemUri.ToString(), FtRequestActionType.UNLOAD, false, norneniaDBConnection, trans);
                            }

                            if (wpcommon.ConfigurationFileManager.IndexElasticSearch)
                            {
                                InsertFTRequest(itemUri, false, IndexAction.delete, null, norneniaDBConnection, trans);
                            }

                            cmdInsertIntoRecycleBin.Parameters.Clear();

                            dataAccess.SetCmdInsertIntoRecycleBin(cmdInsertIntoRecycleBin, hLevel.Repository.owner, pu, itemUri);

                            // Parameters are cleared before each row because
                            // SetCmdInsertIntoRecycleBin fills the same reused command again.
                            int numAffectedRows = cmdInsertIntoRecycleBin.ExecuteNonQuery();
                        }
                    }

                    cmdSetFulltextTriggerState.SetParamValue("@userid", pu.Id.Value);
                    cmdSetFulltextTriggerState.SetParamValue("@state", false);
                    int numAffectedRecords1 = cmdSetFulltextTriggerState.ExecuteNonQuery();

                    trans.Commit();
                }
            }
        }

        /// <summary>
        /// Sets foldercnt to 1 on rows of the level's repository table whose foreign key equals the
        /// item's first primary key parsed as Int32, within the caller's transaction.
        /// </summary>
        private void ClearLevelForeignKey(ItemURI itemUri, HierarchyLevel hLevel, NorneniaDBConnection norneniaDBConnection, IDbTransaction trans)
        {
            using (NorneniaDBCommandBuilder.Update cmdUpdateParentFolderLevelFolderCnt = norneniaDBConnection.CreateUpdate(trans, hLevel.Repository.fullTableName))
            {
                cmdUpdateParentFolderLevelFolderCnt.AddConditionEqual(hLevel.ForeignKey, DbType.Int32, Convert.ToInt32(itemUri.FirstPrimaryKeyAsString));
                cmdUpdateParentFolderLevelFolderCnt.AddSet("foldercnt", 1);
                var numAffectedRecords = cmdUpdateParentFolderLevelFolderCnt.Execute();
            }
        }

        /// <summary>
        /// Same update as ClearLevelForeignKey but sets doccnt; ItemClearContents calls it with the
        /// document level so its table and foreign key are used.
        /// </summary>
        private void ClearDocumentForeignKey(ItemURI itemUri, HierarchyLevel hLevel, NorneniaDBConnection norneniaDBConnection, IDbTransaction trans)
        {
            using (NorneniaDBCommandBuilder.Update cmdUpdateParentFolderLevelDocCnt = norneniaDBConnection.CreateUpdate(trans, hLevel.Repository.fullTableName))
            {
                cmdUpdateParentFolderLevelDocCnt.AddConditionEqual(hLevel.ForeignKey, DbType.Int32, Convert.ToInt32(itemUri.FirstPrimaryKeyAsString));
                cmdUpdateParentFolderLevelDocCnt.AddSet("doccnt", 1);
                var numAffectedRecords = cmdUpdateParentFolderLevelDocCnt.Execute();
            }
        }

        /// <summary>
        /// Deletes the share record, keyed by id = ShareId, from the repository of the share's
        /// level, then drops the matching cache entry. The caller's uri is changed by
        /// ConvertToShare(0, 0, 0) before the cache key is read from it. The cache entry is removed
        /// whatever DeleteMasterItem returned.
        /// </summary>
        public bool HierarchyShareDelete(ItemURI uri, NorneniaUser pu)
        {
            Repository rep = GetHierarchyLevel(uri.ShareHierarchyId,uri.ShareLevelId).Repository;
            List<NameValue> keys = new List<NameValue>() { new NameValue() { Name = "id", Value = uri.ShareId } };
            bool ret = DeleteMasterItem(pu, rep, keys, uri, true);
            uri.ConvertToShare(0, 0, 0);
            if(uri.HasEid)
                this.SharesCache.Remove(uri.Level, uri.Eid.TextEid, uri.ShareId);
            else
                this.SharesCache.Remove(uri.Level, null, uri.ShareId);
            return ret;
        }

        /// <summary>
        /// For each archive holding the tenant's document units, opens a connection and transaction
        /// and loads the lock records. It then loads checkout details unit by unit from each unit's
        /// checkout table. Collection stops once the list exceeds DocResultRowCount.
        /// </summary>
        public List<DataAccess.DocCheckoutInfo> DocumentListLocks(NorneniaUser currentUser, SwLog swLog,
            int tenantId, int? userId, out bool resultClipped)
        {
            var list = new List<DataAccess.DocCheckoutInfo>();

            resultClipped = false;
           
            INorneniaArchive pa = wpcommon.NorneniaArchiveHelper.ConnectForUser(currentUser);
            var unitListPerArchive = GetArchiveUnitsByTenant(pa, tenantId);

            foreach (var unitListPerArchiveEntry in unitListPerArchive)
            {
                var archiveUnitId = unitListPerArchiveEntry.Key;
                var unitsInArchive = unitListPerArchiveEntry.Value;
                using (var sqlConnection = pa.GetDbConnection(archiveUnitId))
                using (var transaction = sqlConnection.BeginTransaction())
                {
                    var schemaPrefix = pa.GetDBSchemeForArchive(archiveUnitId);

                    var lockInfos = dataAccess.LoadDocumentLockInfos(swLog, sqlConnection, transaction, schemaPrefix,
                        pa.Location, archiveUnitId, unitsInArchive, userId);

                    // Locks are trimmed per archive. With a limit of 100 and 130 locks, only the
                    // first 100 are kept and resultClipped becomes true.
                    if (lockInfos.Count > wpcommon.ConfigurationFileManager.DocResultRowCount)
                    {
                        lockInfos = lockInfos.Take(wpcommon.ConfigurationFileManager.DocResultRowCount).ToList();
                        resultClipped = true;
                    }

                    foreach (var unit in unitsInArchive)
                    {
                        string checkOutTableName = pa.GetTableName(archiveUnitId, unit.Id).Desc;

                        var checkOutInfos = dataAccess.LoadDocCheckoutInfo(swLog, sqlConnection, transaction,
                            checkOutTableName, lockInfos.Where(li => li.Unit == unit));

                        list.AddRange(checkOutInfos);
                        // The check is strictly greater than the limit, so exactly
                        // DocResultRowCount rows do not stop the loops or set resultClipped.
                        if (list.Count > wpcommon.ConfigurationFileManager.DocResultRowCount)
                            break;

                    }
                }

                if (list.Count > wpcommon.ConfigurationFileManager.DocResultRowCount)
                    break;
            }

            // The final trim keeps the first DocResultRowCount rows. For example, 103 rows against
            // a limit of 100 leave 100 rows and set resultClipped.
            if (list.Count > wpcommon.ConfigurationFileManager.DocResultRowCount)
            {
                list = list.Take(wpcommon.ConfigurationFileManager.DocResultRowCount).ToList();
                resultClipped = true;
            }


            return list;
        }

        /// <summary>
        /// Builds a map from archive id to the document units that the tenant's hierarchies use
        /// there. Hierarchies without a document repository are skipped, and so are those whose
        /// matched archive has Id 0.
        /// </summary>
        private Dictionary<short, List<ArchiveInfo.UnitInfo>> GetArchiveUnitsByTenant(INorneniaArchive pa, int tenantId)
        { 
            // ListArchives is called once; the tenant filter is deferred and runs again over that
            // result for each FirstOrDefault below.
            var archiveInfos = pa.ListArchives().Where(a => a.TenantId == tenantId);

            var unitListPerArchive = new Dictionary<short, List<ArchiveInfo.UnitInfo>>();

            foreach (var hInfo in GetHierarchyInfosForTenant(tenantId))
            {
                if (hInfo.DocumentRepositoryId == 0)
                    continue;
                
                Repository docRepo = GetRepository(hInfo.DocumentRepositoryId, false);

                //which DB?
                var archiveInfo = archiveInfos.FirstOrDefault(a => a.Id == docRepo.archiveID);

                if (archiveInfo.Id == 0)
                    continue;

                // The repository's unit id is narrowed to short to match the unit ids of
                // ArchiveInfo.
                var unitId = (short) docRepo.archiveUnitID;

                var unitInfo = archiveInfo.Units.FirstOrDefault(u => u.Id == unitId);

                AddUnitToArchiveMap(unitListPerArchive, archiveInfo, unitInfo);
            }

            return unitListPerArchive;
        }

        /// <summary>
        /// Passes false to the hierarchy manager and returns its result unchanged.
        /// </summary>
        public RepositoryEntries GetRepositoryEntries()
        {
            return hierarchyManager.GetRepositoryEntries(false);
        }

        public Hierarchies GetHierarchiesFull()
        {
            return hierarchyManager.Hierarchies;
        }

        /// <summary>
        /// The first unit seen for an archive creates its list. Later units are appended only when
        /// no unit with the same Id is already present. For example, units 1, 1, 2 in archive 5
        /// give {5: [1, 2]}.
        /// </summary>
        private void AddUnitToArchiveMap(Dictionary<short, List<ArchiveInfo.UnitInfo>> unitListPerArchive,
            ArchiveInfo archiveInfo, ArchiveInfo.UnitInfo unitInfo)
        {
            List<ArchiveInfo.UnitInfo> unitList;

            if (unitListPerArchive.TryGetValue(archiveInfo.Id, out unitList))
            {
                if (!unitList.Any(u => u.Id == unitInfo.Id))
                    unitList.Add(unitInfo);
            }
            else
                unitListPerArchive.Add(archiveInfo.Id, new List<ArchiveInfo.UnitInfo>() { unitInfo });
        }

        internal partial class EidResolver
        {
            /// <summary>
            /// Set once by the constructor to the module that created the resolver.
            /// </summary>
            private HierarchyModule hostModule;

            public EidResolver(HierarchyModule module)
            {
                hostModule = module;
            }
        }

    }
}
