/*
 * Exposes document operations of the service: retrieving a document by item URI or EID, retrieving
 * one by a single search value, producing a PDF, and creating a document in an archive. Each
 * operation takes the caller from CurrentNorneniaUser and connects an archive for that user and
 * the client host. It then wraps the archive in NorneniaArchiveWcf to move data between archive
 * documents and NorneniaDocument objects. PDF retrieval works in two steps: a first call either
 * returns a stored text file or starts a conversion job, and later calls pass the job id back as
 * continueId to poll it. Document creation runs the archiving, hierarchy insert and fulltext
 * requests in one database transaction that is committed only at the end.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Channels;
using Nornenia.API;
using Nornenia.API.Fulltext;
using wpcommon;
using inPoint.Fulltext.API;
using Nornenia.Archive;
using Nornenia.Archive.Common;
using Nornenia.Common;
using Nornenia.Conversion.Service.Contract;
using Nornenia.DB; using static Nornenia.DB.DBAccess;
using Nornenia.Security;
using Nornenia.Unify.Common;
using Nornenia.WCF.Cloud;
using HierarchyCommon;
using HierarchyModule;
using workplace.AccessControlCommon;
using workplace.AccessControlModule;

namespace Nornenia.WCF
{
    using WPCommon = wpcommon;

    public partial class NorneniaWCF
    {
        /// <summary>
        /// Resolves the URI and the EID, optionally authorizes Read and View, and loads either the
        /// full document or only its description. It then adds cloud-sync visual state and, for
        /// directory documents, the deleted_state column. Setting skipSecurity bypasses the
        /// authorization block entirely.
        /// </summary>
        public NorneniaDocument DocumentRetrieveEx(string itemTextUri, string textEid, bool includeContentInfo, RetrieveOptions options = null, bool skipSecurity = false)
        {
            using (new NorneniaStopWatch(swLog, "DocumentRetrieveEx", itemTextUri, textEid))
            {
                NorneniaUser user = CurrentNorneniaUser;

                ItemURI itemUri = CreateItemUri(itemTextUri, false, true, "textItemUri"); /// should not throw, because 'isTextItemDataRequired = false'
                // When an EID-based URI is expanded, its text form replaces itemTextUri, which is
                // used below only in the error message.
                if (ExpandEidUri(ref itemUri))
                    itemTextUri = (string) itemUri;

                EID eid = null;
                // An explicit textEid wins over the URI's EID and is written back into itemUri, so
                // authorization and the hierarchy lookups below see the same EID. If neither
                // textEid nor the URI provides an EID, the call fails with ArgumentException.
                if (string.IsNullOrEmpty(textEid))
                {
                    eid = itemUri.Eid;
                    if (eid == null)
                    {
                        throw new ArgumentException("'textEid' is null or empty. 'textItemUri'=" + itemTextUri, "textEid");
                    }
                }
                else
                {
                    eid = new EID(textEid);
                    itemUri.Eid = eid;
                }

                NorneniaDocument norneniaDoc = null; // we want to return a document that contains the specified content eid (otherwise, the ItemURI constructor would already have thrown an exception

                // One connection and one command serve the whole call; the command is only used
                // for the deleted_state query at the end.
                using (NorneniaDBConnection db = WPCommon.ConfigurationFileManager.NorneniaDbConnection)
                using (var cmd = db.CreateCommand(null))
                {
                    if (!skipSecurity)
                        using (SecurityManager hm = new SecurityManager(db)) /// WARN: deprecated as of R6 // does all  security checks
                        {
                            // The returned link is not used; only the call's outcome matters, and
                            // the list requests both Read and View.
                            DocumentLink documentLink = hm.AuthorizeDocument(user, itemUri, new List<DocumentAcl>() { DocumentAcl.Read, DocumentAcl.View }, true);
                        } // throws appropriate exceptions for access denial 

                    INorneniaArchive archive = WPCommon.NorneniaArchiveHelper.ConnectForUser(user, FindClientHost());
                    // The archive is bound to this connection with no transaction, for the archive
                    // number carried in the EID.
                    archive.SetDbConnection(eid.Archive, db, null);
                    DocumentRetrieveSetOptions(archive, options);

                    NorneniaArchiveWcf norneniaArchive = new NorneniaArchiveWcf(_fileCache, archive);
                    ItemStatuses itemStatusesEx;
                    // A false includeContentInfo takes the description-only path. Both paths read
                    // the "itemStatusesEx" user value with default 0, so a missing value means no
                    // status flags are set.
                    if (includeContentInfo)
                    {
                        IDocument doc = archive.Retrieve(eid, itemUri.EidVersion);
                        norneniaDoc = norneniaArchive.CreateNorneniaDocument(doc, false);
                        itemStatusesEx = (ItemStatuses)doc.GetUserValue<int>("itemStatusesEx", 0);
                    }
                    else
                    {
                        IDocumentDescription docDesc = archive.RetrieveDesc(eid, itemUri.EidVersion);
                        norneniaDoc = norneniaArchive.CreateNorneniaDocument(docDesc);
                        itemStatusesEx = (ItemStatuses)docDesc.GetUserValue<int>("itemStatusesEx", 0);
                    }

                    // Only documents flagged InCloudSync look up their group-of-document record; a
                    // missing or unfilled record leaves the description as it is.
                    if (itemStatusesEx.HasFlag(ItemStatuses.InCloudSync))
                    {
                        var databaseNames = new DatabaseNames(WPCommon.ConfigurationFileManager.NorneniaDbSchema);
                        var cloudSyncO365 = databaseNames.GetGroupOfDocument(db, null, eid);
                        if (cloudSyncO365 != null && cloudSyncO365.IsFilled)
                        {
                            cloudSyncO365.EnsureVisualState(norneniaDoc.Desc);
                        }
                    }

                    // For directory documents the query is built as "SELECT deleted_state FROM
                    // table WHERE docid=p" plus one "AND key=p" clause per URI key. For example,
                    // two keys give three parameters. The table name comes from this repository,
                    // while each key's DbType comes from the repository resolved for the URI.
                    Repository repository = HierarchyModule.HierarchyModule.Instance.GetDocumentRepositoryCheckEid(itemUri, eid);
                    if (repository.repositoryObjectType == RepositoryObjectType.directoryDocument)
                    {
                        List<NameValue> keys = HierarchyModule.HierarchyModule.Instance.GetKeysForUri(itemUri);
                        Repository doc = HierarchyModule.HierarchyModule.Instance.GetRepositoryForUri(itemUri);
                        cmd.CommandText = $"SELECT deleted_state FROM {repository.fullTableName} WHERE {cmd.AddParameterIn("docid", DbType.AnsiString, eid.DocID)}";
                        foreach (NameValue key in keys)
                        {
                            RepositoryField field = doc.GetField(key.Name);
                            cmd.CommandText += $" AND {key.Name}={cmd.AddParameterIn(key.Name, field.DbType, key.Value)}";
                        }
                        // If no row is found or the column is NULL, DeletedState keeps the value
                        // CreateNorneniaDocument gave it.
                        object deletedState = cmd.ExecuteScalar();
                        if (deletedState != null && deletedState != DBNull.Value)
                            norneniaDoc.DeletedState = Convert.ToInt32(deletedState);
                    }

                    return norneniaDoc;
                }
            }
        }

        /// <summary>
        /// Validates the inputs, then resolves the tenant hierarchy to its document repository and
        /// that repository's archive and unit. It fetches the document matching the one search
        /// value, builds its item URI from the repository's first primary key and the DocID, and
        /// checks Read on that URI before converting the document. Every exception, validation
        /// errors included, is rethrown as a fault.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public NorneniaDocument DocumentRetrieveBySearch(int hierarchyId, string searchField, object searchValue, RetrieveOptions options = null)
        {
            try
            {
                if (hierarchyId == 0)
                {
                    throw new ArgumentException("hierarchyId is 0", nameof(hierarchyId));
                }

                if (string.IsNullOrEmpty(searchField))
                {
                    throw new ArgumentException("searchField is empty", nameof(searchField));
                }

                if (searchValue == null)
                {
                    throw new ArgumentNullException(nameof(searchValue), "searchValue is null");
                }

                NorneniaUser user = CurrentNorneniaUser;
                INorneniaArchive archive = WPCommon.NorneniaArchiveHelper.ConnectForUser(user, FindClientHost());
                DocumentRetrieveSetOptions(archive, options);

                DescValue x = new DescValue(searchField, searchValue);

                HierarchyModule.Services services = HierarchyModule.HierarchyModule.GetServices();
                HierarchyInfo ht = services.GetTenantHierarchy(user.TenantId, hierarchyId);
                Repository repository = services.GetRepository(ht.DocumentRepositoryId, false);

                // The search runs before authorization, because the item URI needed for the check
                // is only known once the document is found.
                IDocument doc = archive.RetrieveByDesc(repository.archiveID, (short)repository.archiveUnitID, new[] { x });

                List<NameValue> itemData = new List<NameValue>
                {
                    new NameValue(repository.FirstPrimaryKey.ColumnName, doc.Eid.DocID),
                };

                // Only the first URI returned for the object is used for the authorization check.
                ItemURI itemUri = services.GetURIsforObject(repository, itemData, doc.Eid, true)[0];

                SecurityManager.AuthorizeDocument(user, DocumentAcl.Read, itemUri);

                NorneniaDocument norneniaDoc = null;
                using (var norneniaArchive = new NorneniaArchiveWcf(_fileCache, archive))
                {
                    norneniaDoc = norneniaArchive.CreateNorneniaDocument(doc, false);
                }

                return norneniaDoc;
            }
            catch (Exception e)
            {
                // The fault message records all three inputs, so a validation failure is reported
                // in the same form as a failed lookup.
                FaultException<NorneniaWCFfaultInfo> x = CreateFault(e, string.Format("Automatic restore failed, document not found using {0}:{1}, {2}:{3} and {4}:{5}"
                    , nameof(hierarchyId), hierarchyId, nameof(searchField), searchField.ToStringEx(), nameof(searchValue), searchValue.ToStringEx()));
                throw x;
            }
        }

        /// <summary>
        /// Normalizes the URI to the original item and asks the conversion service to make sure a
        /// PDF exists. It returns true only for status Done, so Pending, NotAvailable and other
        /// statuses all give false; each result is logged at debug level.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool DocumentEnsurePdf(string textItemUri)
        {
            textItemUri = (string)new ItemUriUtil(textItemUri).OriginalItemURI("textItemUri"); //NOTE: if textItemUri points to 'original', it gets patched anyway

            using (new NorneniaStopWatch(swLog, "DocumentEnsurePdf", textItemUri))
            {
                FileConversionResult res = WPCommon.ConfigurationFileManager.NorneniaConversionConnection.EnsurePdfExists(textItemUri, null);
                log.Debug(string.Format("textItemUri: {0}, res: {1}, resDetail: {2}", textItemUri,
                    res.Status, res.StatusDetail));

                return res.Status == ConversionStatus.Done;
            }
        }

        /// <summary>
        /// Maps a conversion job result to the reply. Done stores the converted bytes as a temp
        /// file under a new chunk id and returns a handle to it; NotAvailable returns null; Pending
        /// returns the job id for polling; any other status throws.
        /// </summary>
        private RetrieveAsPdfResult RetrieveAsPdfEx(FileConversionJobResult jobResult, string textItemUri)
        {
            switch (jobResult.Status)
            {
                case ConversionStatus.Done:
                    string id = ChunkingHelper.GenerateID();
                    // The local handle is not used; the client reaches the temp file through the
                    // id wrapped below.
                    var handle = SetTempFromVector(jobResult.Data, id);
                    var res = new RetrieveAsPdfResult(NorneniaFileHandleServer.Create(id));
                    return res;
                case ConversionStatus.NotAvailable:
                    log.Info("Conversion of " + textItemUri + " to pdf is not available (usually this is only the case with unoconv conversions)");
                    return null;
                case ConversionStatus.Pending:
                    return new RetrieveAsPdfResult(jobResult.JobId);
                default:
                    throw new inPointException(inPointStatus.EXCEPTION_FILECONVERSION, "Conversion of " + textItemUri + " to pdf failed (jobResult:" + jobResult?.Status + ", jobResultDetail:" + jobResult?.StatusDetail + ")");
            }
        }

        /// <summary>
        /// Either polls an existing conversion job, when continueId is given, or serves or starts a
        /// PDF for the item. For version 0 an archived text file is returned directly when one
        /// exists; otherwise a conversion job is started.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        // note: returns null, if document is not available
        public RetrieveAsPdfResult DocumentRetrieveAsPdf(string textItemUri, string continueId)
        {
            try
            {
                using (new NorneniaStopWatch(swLog, "DocumentRetrieveAsPdf", textItemUri))
                {
                    NorneniaUser user = CurrentNorneniaUser;

                    // A non-empty continueId only fetches the job's status and maps it, skipping
                    // everything below; textItemUri is then used just for messages.
                    if (!string.IsNullOrEmpty(continueId))
                    {
                        var res = WPCommon.ConfigurationFileManager.NorneniaConversionConnection.JobStatus(continueId, true, true);
                        return RetrieveAsPdfEx(res, textItemUri);
                    }

                    ItemURI itemUri = CreateItemUri(textItemUri, true, true, nameof(textItemUri));
                    if (ExpandEidUri(ref itemUri))
                        textItemUri = (string)itemUri;

                    // security
                    using (SecurityManager hm = new SecurityManager()) /// WARN: deprecated as of R6 // does all  security checks
                    {
                        DocumentLink documentLink = hm.AuthorizeDocument(user, itemUri, new List<DocumentAcl>() { DocumentAcl.Read, DocumentAcl.View }, true);
                    } // throws appropriate exceptions for access denial 

                    // For EidVersion 0 only the first content of the document is examined. Its
                    // file is used if the name ends with TextDataModel.MDFnT; otherwise its
                    // KeyData extension file is used, if present. When neither exists, the code
                    // falls through to conversion.
                    if (itemUri.EidVersion == 0)
                    {
                        /// this is supposed to be the original! (since we're using EidVersion=0, which defaults to archive=0), we could have used the original filename as well
                        // note: the index.txt equivalent convertable of archived document (if any)
                        INorneniaArchive archive = WPCommon.NorneniaArchiveHelper.ConnectForUser(user, FindClientHost());

                        IContent mainContent = archive.Retrieve(itemUri.Eid).Contents.FirstOrDefault();
                        INorneniaFileInfo norneniaFileInfo = null;
                        if (mainContent != null)
                        {
                            //  check dat., ob das hauptcontent schon passt
                            if (!mainContent.File.Name.EndsWith(TextDataModel.MDFnT, StringComparison.InvariantCultureIgnoreCase))
                            {
                                // search for the keydata-content
                                IExtension extIndexTxt = mainContent.FindExtByType(ExtensionType.KeyData);
                                if (extIndexTxt != null)
                                    norneniaFileInfo = extIndexTxt.File;
                            }
                            else
                                norneniaFileInfo = mainContent.File;
                        }
                        if (norneniaFileInfo != null)
                        {
                            // The file found is copied from the archive to a temp file and
                            // returned as a handle, without any conversion.
                            string id = ChunkingHelper.GenerateID();
                            var handle = SetTempFromArchive(archive, norneniaFileInfo, id);
                            var res = new RetrieveAsPdfResult(NorneniaFileHandleServer.Create(id));
                            return res;
                        }
                    }

                    /// Conversion needed
                    FileConversionJobResult jobResult = WPCommon.ConfigurationFileManager.NorneniaConversionConnection.JobConvertArchivedFileToPDF(textItemUri, null, true);

                    // A job that is not finished yet yields Pending with its job id, which the
                    // client sends back as continueId.
                    return RetrieveAsPdfEx(jobResult, textItemUri);
                }
            }
            catch (Exception ex)
            {
                // All exceptions, authorization denials included, become a fault whose message
                // names the continueId.
                throw CreateAndLogFault(ex, "Conversion of " + textItemUri + " to pdf failed. (continueId: " + continueId + ")", "textItemUri");
            }
        }

        /// <summary>
        /// Forwards with the defaults of DocumentCreateEx: no batch mode, security checks on, and
        /// no EID or conid write-back.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string DocumentCreate(
                string folderItemUriOrLink, //[in] item uri/link of archive destination
                NorneniaDocument webDoc,
                ArchiveOptions options = null)
        {
            return DocumentCreateEx(folderItemUriOrLink, webDoc, options);
        }

        /// <param name="fetchConIds">Whether to retrieve the document eid/conids after archiving and store it in webDoc</param>
        public string DocumentCreateEx(
                string folderItemUriOrLink, //[in] item uri/link of archive destination
                NorneniaDocument webDoc,
                ArchiveOptions options = null, bool batchMode = false, bool skipSecurity = false, bool fetchConIds = false)
        {
            // Authorizes Create on the folder unless skipped, writes ACL values into the
            // description, and fills an archive template from webDoc. It then archives the
            // document, following a cloud-sync path when group keys are present, links it into the
            // hierarchy, and queues fulltext requests. The new text EID is returned after commit.
            using (new NorneniaStopWatch(swLog, "DocumentCreateEx", folderItemUriOrLink, batchMode, skipSecurity, fetchConIds))
            {
                NorneniaUser user = CurrentNorneniaUser;

                ItemURI itemUri = new ItemUriUtil(folderItemUriOrLink).OriginalItemURI(nameof(folderItemUriOrLink));
                HierarchyModule.Services services = HierarchyModule.HierarchyModule.GetServices();
                // The repository resolved from the folder URI with no EID supplies the target
                // archive and archive unit.
                HierarchyCommon.Repository doc = services.GetDocumentRepositoryCheckEid(itemUri, (EID)null);

                string textEid = null; // return value

                // The archive connection, hierarchy insert, fulltext requests and trigger updates
                // all share this transaction. An exception before Commit leaves the transaction
                // uncommitted.
                using (NorneniaDBConnection db = WPCommon.ConfigurationFileManager.NorneniaDbConnection)
                using (IDbTransaction transaction = db.BeginTransaction())
                using (NorneniaDBCommand triggerCommand = HierarchyModule.DataAccess.CmdGetSetFtTriggerState(transaction, db))
                {
                    // These defaults, an ACL inherited from the parent with direct assignment,
                    // remain when security is skipped or the target is a desk.
                    var authAclId = AccessControlModule.DefaultAclIdInheritedFromParent;
                    AclAssignmentType authAclAssignmentType = AclAssignmentType.Direct;

                    if (!skipSecurity)
                    {
                        // Desk targets skip authorization here and also skip the hierarchy insert
                        // further down.
                        if (!itemUri.IsDesk)
                        {
                            using (SecurityManager hm = new SecurityManager(db, transaction)) /// WARN: deprecated as of R6 // does all  security checks
                            {
                                ObjectInfo returnInfo = (ObjectInfo)hm.AuthorizeDocument(user, itemUri, DocumentAcl.Create, webDoc.Desc);
                                authAclId = returnInfo.AclId;
                                authAclAssignmentType = returnInfo.AclAssignmentType;
                            } // throws appropriate exceptions for access denial 
                        }
                    }

                    // set PAMACL values ofter testing the user has the rights to change these, see R6[AccessControl] Set PAMACL values after testing for user create 'acl' rights
                    webDoc.Desc = FillIn_NorneniaAcl(webDoc.Desc, authAclId, authAclAssignmentType, true);

                    string hostname = FindClientHost();
                    INorneniaArchive archive = WPCommon.NorneniaArchiveHelper.ConnectForUser(user, hostname);
                    archive.SetDbConnection(doc.archiveID, db, transaction);
                    DocumentCreateSetOptions(archive, options);

                    // The trigger-state command is run with the user's id as "docID" and true
                    // before archiving. The same command runs again with false just before Commit;
                    // if an exception occurs in between, the reset is not run, but the transaction
                    // is not committed either.
                    triggerCommand.SetParamValue("docID", user.Id.Value);
                    triggerCommand.SetParamValue("intParamAsBoolean", true);
                    int triggerCommandRes = triggerCommand.ExecuteNonQuery();

                    EID eid = null;
                    using (NorneniaArchiveWcf norneniaArchive = new NorneniaArchiveWcf(_fileCache, archive))
                    {
                        // The template for the repository's archive and unit is filled from
                        // webDoc, and the call also collects the group-of-document keys that
                        // decide the cloud-sync path.
                        IDocument archiveDoc = archive.DocTemplate(doc.archiveID, (short)doc.archiveUnitID);
                        List<NameValue> groupOfDocumentKeys = new List<NameValue>();
                        norneniaArchive.SetNorneniaDocumentToDocument(webDoc, archiveDoc, options, ref groupOfDocumentKeys);

                        // In the cloud-sync path, taken only when TryCreate returns a filled
                        // object, new content is marked as unable to convert to text. The document
                        // is archived, the group record is inserted with the new EID, and the
                        // document is checked out. Checkout goes directly through the archive when
                        // the caller is "cloudConverter"; otherwise DoCheckout performs it under
                        // that account.
                        var cloudSyncO365 = CloudSyncO365.TryCreate(groupOfDocumentKeys);

                        if (cloudSyncO365 != null)
                        {
                            if (cloudSyncO365.IsFilled)
                            {
                                var databaseNames = new DatabaseNames(WPCommon.ConfigurationFileManager.NorneniaDbSchema);

                                // assuming you cannot convert to text
                                databaseNames.SetNewContentToTextUnable(archiveDoc, true);

                                eid = archive.Archive(archiveDoc);

                                int cloudSyncO365Id = databaseNames.InsertGroupOfDocument(db, transaction, eid,
                                    cloudSyncO365);

                                if (string.Equals(user.Name, "cloudConverter"))
                                {
                                    CheckOutStatus checkOutStatus = archive.CheckOut(eid);
                                }
                                else
                                    DoCheckout(db, transaction, eid, null, hostname);
                            }
                        }

                        // A null eid means the cloud-sync path did not archive, so the document is
                        // archived here and Archive runs exactly once per call.
                        if (eid == null)
                            eid = archive.Archive(archiveDoc);

                        // Conids are copied by position: the nth webDoc content gets the nth
                        // archived content's ConId, and webDoc contents without a counterpart keep
                        // their Conid.
                        if (fetchConIds)
                        {
                            webDoc.Eid = eid;
                            int contentIndex = 0;
                            foreach (var norneniaContent in webDoc.Contents)
                            {
                                var archiveContent = archiveDoc.Contents.ElementAtOrDefault(contentIndex++);
                                if (archiveContent != null)
                                    norneniaContent.Conid = archiveContent.ConId;
                            }
                        }

                        if (!itemUri.IsDesk)
                        {
                            // The new EID is linked under the folder in the same transaction; the
                            // flag passed as !batchMode is false in batch mode.
                            HierarchyModule.HierarchyModule.Instance.InsertDocumentToHierarchy(user, itemUri, new List<string>() { eid.TextEid }, db, transaction, !batchMode, true);
                        }

                        textEid = eid.TextEid;
                    }


                    // The fulltext backends are independent: either, both or neither queue a
                    // request in this transaction, according to configuration.
                    if (WPCommon.ConfigurationFileManager.IndexIntraFind)
                    {
                        StringCollection itemUriOrEidsIDs = new StringCollection();
                        int pos = itemUriOrEidsIDs.Add(textEid);

                        HierarchyModule.Services srvc = HierarchyModule.HierarchyModule.GetServices();
                        bool b = srvc.CreateDocumentFulltextRequest(itemUriOrEidsIDs, itemUri.ToString(), FtRequestActionType.create, false, db, transaction);
                    }


                    if (WPCommon.ConfigurationFileManager.IndexElasticSearch)
                    {
                        // The request's URI combines the folder URI with the new EID and uses the
                        // Update action, whereas the IntraFind request above passes the bare text
                        // EID with create.
                        HierarchyModule.HierarchyModule.GetServices().InsertFTRequest(new ItemURI(itemUri.ToString(), eid), false, IndexAction.Update, null, db, transaction);
                    }

                    triggerCommand.SetParamValue("docID", user.Id.Value);
                    triggerCommand.SetParamValue("intParamAsBoolean", false);
                    int triggerCommandResEx = triggerCommand.ExecuteNonQuery();

                    transaction.Commit();
                }
                // The text EID is returned only after Commit has succeeded; any earlier failure
                // throws instead.
                return textEid;
            }
        }

        /// <summary>
        /// A null user selects the "cloudConverter" account through the user cache. A new archive
        /// connection is bound to the caller's connection and transaction, so the checkout belongs
        /// to the same uncommitted work; the returned status is discarded.
        /// </summary>
        private void DoCheckout(NorneniaDBConnection db, IDbTransaction dbTransaction, EID eid, NorneniaUser user, string hostname)
        {
            if (user == null)
                user = GetUserByNameWithCache("cloudConverter");

            INorneniaArchive ar = WPCommon.NorneniaArchiveHelper.ConnectForUser(user, hostname);
            ar.SetDbConnection(eid.Archive, db, dbTransaction);
            var status = ar.CheckOut(eid);
        }
    }
}
