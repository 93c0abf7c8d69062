using Elasticsearch.Net;
using inPoint.Common;
using inPoint.Fulltext.API;
using inPoint.Fulltext.Config;
using inPoint.Fulltext.FileToText;
using log4net;
#if Elasticsearch514
using ElsTransportClient = Elasticsearch.Net.ElasticHttpClient;
#else
using ElsTransportClient = Elasticsearch.Net.ElasticLowLevelClient;
#endif
using Nornenia.API;
using Nornenia.Archive;
using Nornenia.Archive.Common;
using Nornenia.DB; using static Nornenia.DB.DBAccess;
using static Nornenia.NorneniaStopWatch;
using Nornenia.Unify.CommonItemURI;
using NameValue = Nornenia.API.NameValue;
using Nornenia.Unify.Common;
using Nornenia.Unify.Common.Search;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Text;



namespace inPoint.Fulltext
{
    public partial class IndexerWorker
    {
        private NorneniaDBCommand DbGetDeleteQItem(SharedDBCommand db, long id)
        {
            if (db.updateQItem == null)
            {
                db.updateQItem = db.dbConn.CreateCommand(db.dbTran);
                db.updateQItem.CommandText = $"DELETE FROM {_tableCache.DbScheme}.IP_FULLTEXT_QUEUE {(db.updateQItem.IsMSSQL ? "WITH(READPAST) " : string.Empty)}WHERE ID={db.updateQItem.AddParameterIn("ID", DbType.Int64, id)}";
            }
            else
            {
                db.updateQItem.SetParamValue(0, id);
            }

            return db.updateQItem;
        }

        private NorneniaDBCommand DbGetDocumentByMinMax(SharedDBCommand db, int hierarchyId, int folderkey, string minDocid, string maxDocid)
        {
            NorneniaDBCommand cmd = db.getDocumentByMinMax;

            if (cmd == null || db.hierarchyIdDocument != hierarchyId)
            {
                HierarchyTableInfo hi = _tableCache.GetHierarchyInfo(hierarchyId);

                if (cmd == null)
                {
                    db.getDocumentByMinMax = cmd = db.dbConn.CreateCommand(db.dbTran);
                }
                else
                {
                    cmd.Parameters.Clear();
                }
                db.hierarchyIdDocument = hierarchyId;
                string NOLOCK = cmd.IsMSSQL ? " WITH (NOLOCK) " : "";

                cmd.CommandText = $@"select d.DOCID, d.ACL_ID, a.LAST_MODIFIED_AT, l.DELETED from {hi.LinkTable}{""} l{NOLOCK}
    INNER JOIN {hi.DocumentTable} d{NOLOCK} on l.DOCID = d.DOCID
    LEFT OUTER JOIN {_tableCache.DbScheme}.NORNENIA_ACLREF a{NOLOCK} on a.ACL_ID=d.ACL_ID
where l.ID = {cmd.AddParameterIn("ID", DbType.Int32, folderkey)}
 AND d.DOCID 
  BETWEEN {cmd.AddParameterIn("MINDOCID", DbType.AnsiString, minDocid, 50)} 
      AND {cmd.AddParameterIn("MAXDOCID", DbType.AnsiString, maxDocid, 50)}";
            }
            else
            {
                cmd.SetParamValue("ID", folderkey);
                cmd.SetParamValue("MINDOCID", minDocid);
                cmd.SetParamValue("MAXDOCID", maxDocid);
            }
            return db.getDocumentByMinMax;
        }

        private NorneniaDBCommand DbGetFolder(SharedDBCommand db, int hierarchyId, int folderkey)
        {
            NorneniaDBCommand cmd = db.getFolder;

            if (cmd == null || db.hierarchyIdFolder != hierarchyId)
            {
                HierarchyTableInfo hi = _tableCache.GetHierarchyInfo(hierarchyId);

                if (cmd == null)
                {
                    cmd = db.dbConn.CreateCommand(db.dbTran);
                }
                else
                {
                    cmd.Parameters.Clear();
                }

                if (hi.HType == HierarchyType.Standard)
                {
                    if (db.dbConn.IsMSSQL)
                    {
                        cmd.CommandText = $@"With ElTree As
(
  Select p.*, 1 as [HLEVEL] From {hi.FolderTable} p where p.ID = {cmd.AddParameterIn("ID", DbType.Int32, folderkey)}
  Union All
  Select c.*,  [HLEVEL] + 1 as [HLEVEL]   From {hi.FolderTable} c
  Join ElTree
  On ElTree.PARENT_ID = c.ID and c.ID != 0
)
  Select t.ID as FOLDER_ID,a.ACL_ID,a.LAST_MODIFIED_AT AS ACL_LAST_MODIFIED_AT, t.DELETED ,f.ID as FORMAT_ID,f.MODIFIED AS FORMAT_MODIFIED,uC.DISPLAY_NAME as CREATOR_NAME, uM.DISPLAY_NAME as LASTMODIFIED_NAME, t.* From ElTree t 
    LEFT OUTER JOIN {_tableCache.DbScheme}.NORNENIA_ACLREF      a ON a.ACL_ID = t.ACL_ID
    LEFT OUTER JOIN {_tableCache.DbScheme}.IP_FORMAT_OWNER f ON f.ID     = t.FORMAT_ID
    LEFT OUTER JOIN {_tableCache.DbScheme}.NORNENIA_USERREFERENCE uC ON t.CREATOR_ID  = uC.USER_ID
    LEFT OUTER JOIN {_tableCache.DbScheme}.NORNENIA_USERREFERENCE uM ON t.MODIFIED_ID = uM.USER_ID
ORDER BY HLEVEL DESC";
                    }
                    else
                    {
                        cmd.CommandText = $@"select t.ID as FOLDER_ID,a.ACL_ID,a.LAST_MODIFIED_AT AS ACL_LAST_MODIFIED_AT, t.DELETED ,f.ID as FORMAT_ID,f.MODIFIED AS FORMAT_MODIFIED,uC.DISPLAY_NAME as CREATOR_NAME, uM.DISPLAY_NAME as LASTMODIFIED_NAME, t.* from (
SELECT f.*,HLEVEL from {hi.FolderTable} f inner join (
    SELECT fTab.ID, LEVEL as HLEVEL FROM {hi.FolderTable} fTab WHERE fTab.ID <> 0
    START WITH fTab.ID = {cmd.AddParameterIn("ID", DbType.Int32, folderkey)}
    CONNECT BY  PRIOR fTab.PARENT_ID = fTab.ID) fRec on fRec.Id = f.Id
) t
    LEFT OUTER JOIN {_tableCache.DbScheme}.NORNENIA_ACLREF      a ON a.ACL_ID = t.ACL_ID
    LEFT OUTER JOIN {_tableCache.DbScheme}.IP_FORMAT_OWNER f ON f.ID     = t.FORMAT_ID
    LEFT OUTER JOIN {_tableCache.DbScheme}.NORNENIA_USERREFERENCE uC ON t.CREATOR_ID  = uC.USER_ID
    LEFT OUTER JOIN {_tableCache.DbScheme}.NORNENIA_USERREFERENCE uM ON t.MODIFIED_ID = uM.USER_ID
ORDER BY HLEVEL DESC";
                    }
                }
                else if (hi.HType == HierarchyType.MailBox)
                {
                    if (db.dbConn.IsMSSQL)
                    {
                        cmd.CommandText = $@"With ElTree As
(
  Select m.EMAIL as MBX_ADDR,m.NAME as MBX_NAME, m.WEBDAVNAME as  MBX_WEBDAVNAME, p.NAME, p.WEBDAVNAME, p.ID, p.PARENT_ID,p.DELETED,CASE WHEN p.ACL_ID = -1 THEN m.ACL_ID ELSE p.ACL_ID END AS ACL_ID, 1 as [HLEVEL] From {hi.FolderTable} p INNER JOIN {hi.MailBoxTable} m on m.ID = p.MAILBOX_ID where p.ID = {cmd.AddParameterIn("ID", DbType.Int32, folderkey)}
  Union All
  Select null as MBX_ADDR, null as MBX_NAME, null as MBX_WEBDAVNAME, c.NAME, c.WEBDAVNAME, c.ID, c.PARENT_ID,c.DELETED,c.ACL_ID,  [HLEVEL] + 1 as [HLEVEL] From {hi.FolderTable} c
  Join ElTree
  On ElTree.PARENT_ID = c.ID and c.ID != 0
)
Select t.ID as FOLDER_ID,a.ACL_ID,a.LAST_MODIFIED_AT AS ACL_LAST_MODIFIED_AT, t.DELETED, t.* From ElTree t 
    LEFT OUTER JOIN {_tableCache.DbScheme}.NORNENIA_ACLREF      a ON a.ACL_ID = t.ACL_ID
ORDER BY HLEVEL DESC";
                    }
                    else
                    {
                        cmd.CommandText = $@"select t.ID as FOLDER_ID,a.ACL_ID,a.LAST_MODIFIED_AT AS ACL_LAST_MODIFIED_AT, t.DELETED ,t.* from (
SELECT m.EMAIL as MBX_ADDR,m.NAME as MBX_NAME, m.WEBDAVNAME as  MBX_WEBDAVNAME, f.NAME, f.WEBDAVNAME, f.ID, f.PARENT_ID,f.DELETED,CASE WHEN f.ACL_ID = -1 AND f.PARENT_ID = 0 THEN m.ACL_ID ELSE f.ACL_ID END AS ACL_ID, LEVEL as HLEVEL FROM {hi.FolderTable} f 
    INNER JOIN {hi.MailBoxTable} m ON F.MAILBOX_ID = m.ID 
    WHERE m.ID <> 0
START WITH f.ID = {cmd.AddParameterIn("ID", DbType.Int32, folderkey)}
CONNECT BY  PRIOR f.PARENT_ID = f.ID
) t
    LEFT OUTER JOIN {_tableCache.DbScheme}.NORNENIA_ACLREF      a ON a.ACL_ID = t.ACL_ID
ORDER BY HLEVEL DESC";
                    }
                }
                else
                {
                    throw new ArgumentException(String.Format("The HierarchyType '{0}' is not supported!", hi.HType));
                }
                db.getFolder = cmd;
                db.hierarchyIdFolder = hierarchyId;
            }
            else
            {
                db.getFolder.SetParamValue("ID", folderkey);
            }
            return db.getFolder;
        }


        public void WriteIndexDocuments(ItemURI itemuri, FormatInfo format, AllowedList folderAcl, string minDocId, string maxDocId)
        {
            int hierarchyId = itemuri.HierarchyID;
            HierarchyTableInfo hi = _tableCache.GetHierarchyInfo(hierarchyId);

            QueueItem qItem = new QueueItem(0, 0, itemuri.ShortUrl) { MinDOCID = minDocId, MaxDOCID = maxDocId, Source = config.Source[0]};
            IndexItemFolder folder = new IndexItemFolder { Format = format, Acl = folderAcl, TreeFolderVisibilityChild = null};

            using (NorneniaDBConnection conn = GetNorneniaArchive().GetDbConnection(hi.ArchiveId))
            using (SharedDBCommand db = new SharedDBCommand(conn))
            {
                WriteIndexDocuments(db, qItem, folder);
            }
        }

        public IndexItem CreateIndexItemFolder(QueueItem qItem)
        {
            int hierarchyId = qItem.SimpleUri.HierarchyID;
            HierarchyTableInfo hi = _tableCache.GetHierarchyInfo(hierarchyId);

            using (NorneniaDBConnection conn = GetNorneniaArchive().GetDbConnection(hi.ArchiveId))
            using (SharedDBCommand db = new SharedDBCommand(conn))
            {
                return CreateIndexItemFolder(db, qItem).CreateIndexItem();
            }
        }

        public IndexStatus WriteDocumentFull(ItemURI itemuri, string minDocId, string maxDocId)
        {
            QueueItem qItem = new QueueItem(0, 0, itemuri.ShortUrl) { MinDOCID = minDocId, MaxDOCID = maxDocId, Source = config.Source[0]};

            int hierarchyId = itemuri.HierarchyID;
            HierarchyTableInfo hi = _tableCache.GetHierarchyInfo(hierarchyId);

            using (NorneniaDBConnection conn = GetNorneniaArchive().GetDbConnection(hi.ArchiveId))
            using (SharedDBCommand db = new SharedDBCommand(conn))
            {
                IndexStatus status = WriteDocumentFull(db, qItem);
                WriteItemToIndex(db, null);
                return status;
            }
        }

        public IndexStatus WriteDocumentFull(SharedDBCommand db, QueueItem qItem)
        {
            using (new NorneniaStopWatch(swLog, "WriteDocumentFull", qItem.FTItemUri))
            {
                IndexItemFolder folder = CreateIndexItemFolder(db, qItem);
                return WriteIndexDocuments(db, qItem, folder);
            }
        }


        private IndexStatus WriteIndexDocuments(SharedDBCommand db, QueueItem qItem, IndexItemFolder folder)
        {
            string minDocId = qItem.MinDOCID;
            string maxDocId = qItem.MaxDOCID;

            ItemURI itemuri = qItem.AbsoluteUri;
            bool isDirectShare = itemuri.IsShare;

            FormatInfo format = folder.Format;
            AllowedList folderAcl = folder.Acl;
            List<NameValue> metaData = folder.CombineMetaData();
            int? treeFolderVisibility = folder.TreeFolderVisibilityChild;

            int hierarchyId = itemuri.HierarchyID;
            HierarchyTableInfo hi = _tableCache.GetHierarchyInfo(hierarchyId);
            int folderid = Convert.ToInt32(((List<NameValueString>)itemuri.PrimaryKeys)[0].Value);
            IndexStatus statusGlobal = IndexStatus.Full;

            NorneniaDBCommand cmd = null;
            if (!String.IsNullOrEmpty(minDocId) && !String.IsNullOrEmpty(maxDocId) && !String.Equals(minDocId, maxDocId))
            {
                cmd = DbGetDocumentByMinMax(db, hierarchyId, folderid, minDocId, maxDocId);
            }
            else
            {
                EID eid = qItem.SimpleUri.HasEid ? new EID(qItem.SimpleUri.Eid.TextEid) : new EID(0, hi.ArchiveId, hi.ArchiveUnitId, minDocId);
                cmd = DbGetDocumentByMinMax(db, hierarchyId, folderid, eid.DocID, eid.DocID);
            }

            // Breadcrumb for all documents of the are same, documents are in the same folder

            string breadcrumb = folder.BreadcrumbAsString;

            using (IDataReader reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    string docId = reader.GetString(0);
                    int aclId = DbAccess.ConvertValue(reader, 1, -1);
                    DateTime aclLastModifiedAt = DbAccess.ConvertValue(reader, 2, DateTime.MaxValue);
                    bool deleted = DbAccess.ConvertValue(reader, 3, 0) > 0;

                    EID eid = new EID(0, hi.ArchiveId, hi.ArchiveUnitId, docId);
                    AllowedList acl = ((aclId == -1 | isDirectShare) ? folderAcl : _aclCache.GetACL(aclId, aclLastModifiedAt, false, false));

                    IndexStatus status;
                    IndexItem idx = CreateIndexDocument(db, qItem, qItem.SimpleUri, eid, format, acl, breadcrumb, out status);
                    if (status != IndexStatus.Full)
                    {
                        statusGlobal = status;
                    }

                    if (metaData != null)
                    {
                        idx.MetaDataParent.AddRange(metaData);
                    }

                    idx.MetaDataLast.Add(new NameValue("deleted", deleted || folder.AnyDeleted));

                    if (treeFolderVisibility.HasValue)
                    {
                        idx.MetaDataLast.Add(new NameValue("browseGroup", treeFolderVisibility));
                    }

                    WriteItemToIndex(db, idx);
                    _perfCount.IncDocument(statusGlobal);
                }
            }

            return statusGlobal;
        }

        private bool IsDirectlySharedDocument(ItemURI itemuri, IndexActionData actionData)
        {
            if (!itemuri.IsShare)
            {
                return false;
            }
            if (actionData == null)
            {
                return false;
            }
            return actionData.ShareIsDocument;
        }

        public IndexItem CreateIndexDocument(SharedDBCommand db, QueueItem qItem, ItemURI itemuri, EID eid, FormatInfo format, AllowedList acl, string parentBreadcrumb, out IndexStatus status)
        {
            log.Info(() => { return $"CreateIndexDocument: itemuri='{itemuri.ToStringEx()}', eid='{eid.ToStringEx()}'"; });

            status = IndexStatus.NotSet;
            IDocument doc = db.GetNorneniaArchive(eid.Archive).Retrieve(eid);

            IndexItem idx = new IndexItem();
            List<NameValue> metaData = new List<NameValue>();

            foreach (FieldSetting field in format.DocumentFieldSetting)
            {
                object value = DocumentGetValue(doc, field, qItem.TenantId);
                if (value != null)
                {
                    metaData.Add(new NameValue(field.NameShort, value));
                }
            }

            status |= IndexStatus.Metadata;

            StringBuilder body = new StringBuilder();
            List<string> hashes = new List<string>();

            string docHash = doc.GetUserValue("DOCHASH", "");
            string docRelHash = doc.GetUserValue("DOCRELHASH", "");
            if (!string.IsNullOrEmpty(docHash))
            {
                hashes.Add(docHash);
            }
            if (!string.IsNullOrEmpty(docRelHash))
            {
                hashes.Add(docRelHash);
            }

            try
            {
                bool bodyReadError = false;

                foreach (var cont in doc.Contents)
                {
                    if (manager.ContentFilter.IncludeContent(qItem.Source.ContentFilter, cont))
                    {
                        log.Info(() => { return $"ConId='{cont.ConId.ToStringEx()}', Name='{cont.File.Name.ToStringEx()}'"; });

                        using (new NorneniaStopWatch(swLog, "CreateIndexDocument_ExtractBody", eid, cont.File.Name))
                        {
                            inPoint.Fulltext.API.FileToText.ExtractInfo info = _fileToText.Extract(qItem.Source.Converter, cont.File.Id, Path.GetExtension(cont.File.Name));
                            if (info.Status != FulltextStatus.OK)
                            {
                                log.Warn(string.Format("Error reading the body of the document '{0}', Content: '{1}', Name: '{2}': Status: {3}", eid, cont.ConId, cont.File.Name, info.Status));
                                bodyReadError = true;
                            }
                            // Add file-name to the extracted text content before appending it to body
                            if (body.Length > 0 && cont.ContentType == ContentType.Original)
                            {
                                body.AppendLine(cont.File.Name);
                            }
                            body.AppendLine(info.Body);
                            if (info.FileHashes != null)
                            {
                                hashes.AddRange(info.FileHashes);
                            }
                        }
                    }
                    else
                    {
                        log.Info(() => { return $"ConId='{cont.ConId.ToStringEx()}', Name='{cont.File.Name.ToStringEx()}' - skip content"; });
                    }

                }
                if (!bodyReadError)
                {
                    status |= IndexStatus.Body;
                }
            }
            catch (Exception ex)
            {
                log.Error(string.Format("Error reading the body of the document '{0}' (indexing meta data only): {1}", eid, ex.Message), ex);
            }

            metaData.Add(new NameValue("body", body.ToString()));
            metaData.Add(new NameValue("formatId", format.Id));
            metaData.Add(new NameValue("itemUri", itemuri.ToString()));
            metaData.Add(new NameValue("itemType", ItemType.Document.ToString()));
            metaData.Add(new NameValue("indexStatus", status.ToString()));

            metaData.Add(new NameValue("allowedUsers", acl.Users));
            metaData.Add(new NameValue("allowedGroups", acl.Groups));
            metaData.Add(new NameValue("aclId", acl.AclId));
            metaData.Add(new NameValue("fileHashes", hashes.Distinct().ToList()));
            metaData.Add(new NameValue("deleted", doc.DeletedState > 0));

            if (itemuri.HasEid && IsDirectlySharedDocument(itemuri, qItem.ActionData))
            {
                metaData.Add(new NameValue("breadcrumb", parentBreadcrumb));
            }
            else
            {
                metaData.Add(new NameValue("breadcrumb", (parentBreadcrumb + "/" + doc.GetUserValue<string>("WEBDAVNAME", ""))));
            }

            ItemURI newUri;
            if (itemuri.HasEid)
            {
                newUri = itemuri;
            }
            else
            {
                newUri = itemuri.Clone();
                newUri.TextEid = eid.TextEid;
            }
            idx.ItemUri = newUri;
            idx.MetaDataLast = metaData;

            status |= IndexStatus.Plugins;
            return idx;
        }

        public object FolderGetValue(IDataReader reader, FieldSetting field)
        {
            Object value;
            try
            {
                value = reader[field.ColumnName];
            }
            catch (IndexOutOfRangeException ex)
            {
                log.Warn("The column '" + field.ColumnName + "' does not exist in the table and will be ignored!", ex);
                return null;
            }

            if (value == null || value == DBNull.Value)
            {
                return null;
            }

            return field.ConvertFunc(value);
        }

        private IndexItemFolder CreateIndexItemFolder(SharedDBCommand db, QueueItem qItem)
        {
            log.Debug(() => { return $"CreateIndexItemFolder: qItem='{qItem.ToStringEx()}'"; });

            SplittedUri splittedUri = new SplittedUri(qItem.SimpleUri);
            if (splittedUri.Count <= 1)
            {
                return CreateIndexItemFolderORG(db, qItem, null);
            }

            IndexItemFolder idxItemFolder = IndexItemFolder.CreateForUri(splittedUri.FullUri);
            int lastElement = splittedUri.Count - 1;

            for (int i = 0; i < lastElement; i++)
            {
                CreateIndexItemFolderLevel(idxItemFolder, db, qItem, splittedUri.Parts[i], false);
            }

            CreateIndexItemFolderLevel(idxItemFolder, db, qItem, splittedUri.Parts[lastElement], true);
            return idxItemFolder;
        }

        private void CreateIndexItemFolderLevel(IndexItemFolder indexItem, SharedDBCommand db, QueueItem qItem, SplittedUri.UriPart itemUriPart, bool lastElement)
        {
            log.Debug(() => { return $"CreateIndexItemFolderLevel: qItem='{qItem.ToStringEx()}'"; });

            ItemURI itemUri = itemUriPart.FullUri;

            int hierarchyId = itemUri.HierarchyID;
            HierarchyTableInfo hi = _tableCache.GetHierarchyInfo(hierarchyId);
            int folderid = Convert.ToInt32(((List<NameValueString>)itemUri.PrimaryKeys)[0].Value);

            NorneniaDBCommand cmd = DbGetFolder(db, hierarchyId, folderid);

            int aclId = -1;
            DateTime aclLastModifiedAt = DateTime.MinValue;

            int? treeFolderVisibility = GetFolderVisibility(itemUri);

            List<NameValue> metaData = new List<NameValue>();
            List<NameValue> metaDataChild = new List<NameValue>();

            bool folderIsMailBox = (hi.HType == HierarchyType.MailBox);
            FormatInfo folderFormat = folderIsMailBox ? _formatCache.GetFormat(-1, DateTime.MinValue) : null;
            bool folderExists = false;
            List<string> breadcrumb = indexItem.Breadcrumb;

            if (breadcrumb == null)
            {
                breadcrumb = indexItem.Breadcrumb = BeginBreadcrumb(itemUri, hi);
            }

            List<int> indexInDbFolderPath = new List<int>();

            // read all parents settings   
            using (IDataReader reader = cmd.ExecuteReader())
            {
                int ixWEBDAVNAME = reader.GetOrdinal("WEBDAVNAME");
                int ixHLEVEL = reader.GetOrdinal("HLEVEL");
                int actElementIndex = -1;

                while (reader.Read())
                {
                    folderExists = true;
                    actElementIndex += 1;
                    bool isVisible = actElementIndex >= itemUriPart.VisibleStart;
                    bool isLast = lastElement ? DbAccess.ConvertValue(reader, ixHLEVEL, 0) == 1 : false;  // breadcrumb & folder index info

                    indexInDbFolderPath.Add(DbAccess.ConvertValue(reader, 0, -1));

                    int rawAclId = DbAccess.ConvertValue(reader, 1, -1);
                    if (rawAclId >= 0)
                    {
                        aclId = rawAclId;
                        aclLastModifiedAt = DbAccess.ConvertValue(reader, 2, aclLastModifiedAt); // keep the most recent acl LM - at
                    }
                    if (isVisible)
                        breadcrumb.Add(DbAccess.GetValue(reader, ixWEBDAVNAME, ""));

                    if (DbAccess.ConvertValue(reader, 3, 0) > 0)
                    {   // folder deleted
                        indexItem.AnyDeleted = true;
                    }

                    if (hi.HType != HierarchyType.MailBox)
                    {
                        int formatId = DbAccess.ConvertValue(reader, 4, 0);
                        DateTime modified = DbAccess.ConvertValue(reader, 5, DateTime.MaxValue);
                        folderFormat = _formatCache.GetFormat(formatId, modified);
                    }

                    List<NameValue> currentMetaData = null;
                    if (isLast)
                    {
                        currentMetaData = metaData;

                        if (!folderIsMailBox)
                        {
                            #region FOLDER
                            int elementType = DbAccess.ConvertValue(reader, "ELEMENT_TYPE", 0);

                            if (elementType > 0)
                            {
                                currentMetaData.Add(new NameValue("elementType", ((ElementType)elementType).ToString()));
                            }
                            #endregion
                        }
                        else
                        {
                            #region MAILBOX
                            string mailboxWebdavName = DbAccess.ConvertValue<string>(reader, "MBX_WEBDAVNAME", "");
                            breadcrumb.Insert(1, mailboxWebdavName);
                            FieldSetting field = folderFormat.ElementFieldSetting.First(f => String.Equals(f.ColumnName, "WEBDAVNAME"));
                            metaDataChild.Insert(0, new NameValue(field.NameShort, mailboxWebdavName));
                            #endregion
                        }
                        #region COMMON
                    }
                    else
                    {
                        if (isVisible)
                            currentMetaData = metaDataChild;

                        if (folderFormat.TreeFolderVisibility.HasValue)
                        {
                            treeFolderVisibility = folderFormat.TreeFolderVisibility;
                        }
                    }
                    if (currentMetaData != null && isVisible)
                    {
                        foreach (FieldSetting field in folderFormat.ElementFieldSetting)
                        {
                            object value = FolderGetValue(reader, field);
                            if (value != null)
                            {
                                currentMetaData.Add(new NameValue(field.NameShort, value));
                            }
                        }
                    }
                    #endregion
                }
            }

            if (!folderExists)
            {
                throw new IndexingException(String.Format("The folder with the '{0}' was not found!", itemUri), IndexStatus.FolderNotFound);
            }

            //Check folder path in IndexItemFolder
            VerifyFolderPath(itemUriPart.FullUri, indexInDbFolderPath);

            indexItem.IdxItem.MetaDataLast.AddRange(metaData);
            indexItem.IdxItem.MetaDataParent.AddRange(metaDataChild);

            if (lastElement)
            {
                AllowedList folderAcl = _aclCache.GetACL(aclId, aclLastModifiedAt, true, false);

                indexItem.AclId = aclId;
                indexItem.Acl = folderAcl;
                indexItem.Format = folderFormat;
                indexItem.TreeFolderVisibilityChild = treeFolderVisibility;
            }
            else
            {
                indexItem.CombineMetaDataSelf();
            }


        }

        private List<string> BeginBreadcrumb(ItemURI itemUri, HierarchyTableInfo tabs)
        {
            string hierarchyName = itemUri.IsShare
                ? _tableCache.GetHierarchyInfo(itemUri.ShareHierarchyId).HierarchyName
                : tabs.HierarchyName;

            return new List<string>(10) { hierarchyName };
        }

    }
}
