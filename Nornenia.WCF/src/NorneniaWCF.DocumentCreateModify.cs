/*
 * Creates and updates archive documents for the current user, lists the storage schemes and user
 * property columns of a repository, and makes an older document version the current one. The write
 * paths share one pattern. They authorize the user, then switch off the fulltext trigger through a
 * command that takes @user_id and @disable_fulltext_trigger. They then write to the archive,
 * inside an AutoCheckOut when the document already exists. Next they queue fulltext requests
 * according to the IndexIntraFind and IndexElasticSearch settings, and finally switch the trigger
 * back on. DocumentCreateOrModify works on a connection and transaction that the caller supplies
 * and commits. DocumentModify and DocumentRestoreVersion open and commit their own.
 */
using Nornenia.API;
using Nornenia.API.Fulltext;
using Nornenia.Archive;
using Nornenia.Archive.API;
using Nornenia.Conversion.Service;
using Nornenia.DB;
using Nornenia.DB; using static Nornenia.DB.DBAccess;
using Nornenia.Security;
using Nornenia.Unify.Common;
using Nornenia.Utils;
using Nornenia.WCF.Cloud;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Resources;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Web;
using System.Web;
using workplace;
using inPoint.Fulltext.API;
using static workplace.Utilities;
using static workplace.AccessControlModule.AccessControlModule;
using workplace.AccessControlModule;
using workplace.AccessControlCommon;
using wpcommon;
using log4net;
using inPoint.Common;
using Nornenia.Notification;
using DataAccess = Nornenia.WCF.Cloud.DataAccess;

namespace Nornenia.WCF
{
    public partial class NorneniaWCF : INorneniaWCF, INorneniaWCFinternal
    {
        //
        //Core classes to build On premise version
        //
        /// <summary>
        /// Method can modify existing document or create a new one.
        /// </summary>
        /// <param name="uri">Document Item uri</param>
        /// <param name="webDoc"></param>
        /// <param name="replaceContents">On true all old content are replaces by new </param>
        /// <param name="options"></param>
        /// <param name="batchMode">On true items are not inserted into hiararchy and fulltext request is not called, this method will right away exit.</param>
        /// <param name="skipSecurity">On true, security will not be checked (use only in cases where security was checked in upper level).</param>
        /// <param name="fetchConIds">On true, updated document will be obtained from database and webDoc.contents will be filled with conIds.</param>
        /// <returns>Returns the archive EID of the document.</returns>
        public EID DocumentCreateOrModify(
            NorneniaDBConnection dbConn,
            IDbTransaction dbTran,
            NorneniaUser user,
            ItemURI uri,
            NorneniaDocument webDoc,
            bool replaceContents,
            ArchiveOptions options = null,
            bool batchMode = false,
            bool skipSecurity = false,
            bool fetchConIds = false)
        {
            // The stopwatch spans the whole method, and its template placeholders are filled in
            // array order from uri, batchMode, skipSecurity and fetchConIds.
            using (var sw = new NorneniaStopWatch(_sw,
                "uri: {uri}, batchMode {batchMode}, skipSecurity {skipSecurity}, fetchIds {fetchIds}", new object[] { uri, batchMode, skipSecurity, fetchConIds }))
            {
                // An EID in the uri selects the update path. Without one, a new document is
                // created in the repository that the uri resolves to.
                bool modify = uri.HasEid;
                // The resolved archiveID and archiveUnitID are used later to pick the document
                // template and to bind the archive to the caller's connection.
                var location = HierarchyModule.HierarchyModule.GetServices().GetDocumentRepositoryCheckEid(uri, null);
                string txtArchiveEid = null;
                EID archiveEid = null;
                // Connection and Transaction must be prepared in Caller !!!, so we must only set transaction trigger state to nornenia database
                using NorneniaDBCommand cmdTriggerDoc = HierarchyModule.DataAccess.CmdGetSetFtTriggerState(dbTran, dbConn);
                // be sure that user has rights for the operation (create/update documeny), skip checking in case method is called internally.
                int authorizedAclId = AccessControlModule.DefaultAclIdInheritedFromParent;
                // These defaults stay in force when security is skipped or the uri is a desk. They
                // are passed on to SecurityPart below.
                workplace.AccessControlCommon.AclAssignmentType authorizedAclAssignment = AclAssignmentType.Default;
                // For modify, only the Modify right is checked and the result is ignored. For
                // create, the ACL id and assignment type returned by authorization become the
                // security of the new document.
                if (!skipSecurity && !uri.IsDesk)
                {
                    using (var sm = new workplace.AccessControlModule.SecurityManager(dbConn, dbTran))
                    {
                        if (modify)
                        {
                            sm.AuthorizeDocument(user, uri, DocumentAcl.Modify, new List<NameValue>());
                        }
                        else
                        {
                            var newDocSecInfo = sm.AuthorizeDocument(user, uri, DocumentAcl.Create, new List<NameValue>());
                            authorizedAclId = newDocSecInfo.AclId;
                            authorizedAclAssignment = newDocSecInfo.AclAssignmentType;
                        }
                    }
                }

                // A non-empty name property in Desc is kept as given. Only a missing or empty one
                // triggers name derivation and uniqueness validation from webDoc.Name.
                NameValue nameProp = webDoc.Desc.FirstOrDefault(nvi => nvi.Name == NameField.DOCUMENT_PROP_NAME);
                var docName = nameProp?.Value as string;
                if (string.IsNullOrEmpty(docName))
                {
                    docName = RemoveInvalidFileNameCharacters(webDoc.Name);
                    // The combined size of the default element format is passed unchanged to both
                    // the update and create name validators.
                    int elementsSizesCombined = GetElementsCombinedSize(false, ElementFormat.GetCompleteDefaultElementFormat());
                    inPoint.Common.NameUnique nameUni = null;
                    if (modify)
                    {
                        // An update validates the name against the document's own ShortUrl, while
                        // a create validates it against the target's ShortItemUrl.
                        var dui = new ItemUriUtil(uri.ShortUrl);
                        nameUni = ValidateDocumentNameForUpdate(dui, docName, elementsSizesCombined, dbConn, dbTran);
                    }
                    else
                    {
                        var dui = new ItemUriUtil(uri.ShortItemUrl);
                        nameUni = ValidateDocumentNameForCreate(dui, docName, elementsSizesCombined, dbConn, dbTran);
                    }
                    // A recommended name is used only when the conflicting item found is a
                    // different uri. If validation finds the document itself, for example when it
                    // is saved again under its current name, docName stays as it is.
                    if (!string.IsNullOrEmpty(nameUni?.RecommendedName))
                    {
                        if (nameUni.FoundItemUri != uri.ShortUrl)
                        {
                            docName = nameUni.RecommendedName;
                        }
                    }
                    // An empty existing name property receives the computed name; a new property is
                    // added only when none exists.
                    if (nameProp == null)
                    {
                        nameProp = new NameValue(NameField.DOCUMENT_PROP_NAME, docName);
                        webDoc.Desc.Add(nameProp);
                    }
                    else
                    {
                        nameProp.Value = docName;
                    }

                }

                // The last argument is true only for new documents, so SecurityPart receives the
                // authorized ACL together with the fact that the document is being created.
                webDoc.Desc = SecurityPart(webDoc.Desc, authorizedAclId, authorizedAclAssignment, !modify);
                // The archive is bound to the caller's connection and transaction so the archive
                // writes share the caller's transaction. Retention options are prepared before any
                // document is written.
                var archive = NorneniaArchiveHelper.ConnectForUser(user, FindClientHost());
                archive.SetDbConnection(location.archiveID, dbConn, dbTran);
                PrepareArchiveOptionsRetentions(archive, options);
                // The fulltext trigger is switched off for this user before the archive is
                // written. The fulltext requests are queued explicitly further down.
                cmdTriggerDoc.SetParamValue("@user_id", user.Id.Value);
                cmdTriggerDoc.SetParamValue("@disable_fulltext_trigger", true);
                cmdTriggerDoc.ExecuteNonQuery();
                using (var writer = new NorneniaArchiveWcf(_fileCache, archive))
                {
                    IDocument archiveDoc = null;
                    if (modify)
                    {
                        // With replaceContents, the existing contents are cleared before webDoc is
                        // applied. Otherwise the retrieved contents are still in archiveDoc when
                        // webDoc is written onto it.
                        archiveDoc = archive.Retrieve(uri.Eid);
                        if (replaceContents)
                        {
                            archiveDoc.Contents.Clear();
                        }
                    }
                    else
                    {
                        // A new document starts from the repository template of the resolved
                        // archive and archive unit.
                        archiveDoc = archive.DocTemplate(location.archiveID, (short)location.archiveUnitID);
                    }
                    // The properties, contents and options of webDoc are copied onto archiveDoc,
                    // whether it was retrieved or created from the template.
                    writer.SetNorneniaDocumentToDocument(webDoc, archiveDoc, options);
                    if (modify)
                    {
                        // On update the EID is the uri's own, and the write happens under
                        // AutoCheckOut. Afterwards the cached security for the uri is cleared. On
                        // create, the EID is the one Archive returns.
                        archiveEid = uri.Eid;
                        using (var ac = new AutoCheckOut(uri.Eid, archiveDoc, archive))
                        {
                            archive.Archive(archiveDoc);
                        }
                        SecurityManager.CacheClearSecurity((string)uri);
                    }
                    else
                    {
                        archiveEid = archive.Archive(archiveDoc);
                    }
                    // Only when fetchConIds is set does webDoc receive the resulting EID and the
                    // content ids the archive assigned.
                    if (fetchConIds)
                    {
                        webDoc.Eid = archiveEid;
                        foreach (var norneniaCon in webDoc.Contents)
                        {
                            // Contents are matched by the location the archive assigned against
                            // the nornenia content EID; contents with no match keep their previous
                            // Conid.
                            var foundCon = archiveDoc.Contents.FirstOrDefault(c => c.Order == norneniaCon.Eid);
                            if (foundCon != null)
                            {
                                norneniaCon.Conid = foundCon.ConId;
                            }
                        }
                    }
                    // Only new documents that are not on a desk are linked into the hierarchy. The
                    // last argument is the inverse of batchMode.
                    if (!modify)
                    {
                        if (!uri.IsDesk)
                        {
                            HierarchyModule.HierarchyModule.Instance.InsertDocumentToHierarchy(
                                user, uri, new List<string> { archiveEid.TextEid }, dbConn, dbTran, !batchMode);
                        }
                    }
                    // The text EID is captured inside the writer scope because both fulltext
                    // request paths below use it after the writer is disposed.
                    txtArchiveEid = archiveEid.TextEid;
                }
                // The IntraFind request uses the Modify action for updates and Insert for new
                // documents, keyed by the text EID and the uri's ShortItemUrl.
                if (ConfigurationFileManager.IndexIntraFind)
                {
                    var services = HierarchyModule.HierarchyModule.GetServices();
                    var eidsCopy = new StringCollection();
                    eidsCopy.Add(txtArchiveEid);
                    services.CreateDocumentFulltextRequest(
                        eidsCopy, uri.ShortItemUrl, modify ? FtRequestActionType.Modify : FtRequestActionType.Insert, false, dbConn, dbTran);
                }
                // The indexing request gets a fresh ItemURI built from the uri string plus the new
                // text EID. This gives a uri that carries the EID even on create, where the
                // original uri had none.
                if (ConfigurationFileManager.IndexElasticSearch)
                {
                    HierarchyModule.HierarchyModule.GetServices().InsertFTRequest(new ItemURI((string)uri, new EID(txtArchiveEid)),
                        false, IndexAction.Index, null, dbConn, dbTran);
                }
                // The trigger is switched back on through the same command. There is no commit
                // here, because the caller owns the transaction.
                cmdTriggerDoc.SetParamValue("@user_id", user.Id.Value);
                cmdTriggerDoc.SetParamValue("@disable_fulltext_trigger", false);
                var resCmdTriggerDoc = cmdTriggerDoc.ExecuteNonQuery();
                return archiveEid;
            }
        }
        /// <summary>
        /// Method used to update an existing document(Modify).
        /// </summary>
        /// <param name="itemTextUri">Item Uri</param>
        /// <param name="webDoc">Contains document properties  and document contents</param>
        /// <param name="options">Document storage options (expiration time, scheme, ...)</param>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void DocumentModify(
            string itemTextUri,
            NorneniaDocument webDoc,
            ArchiveOptions options = null)
        {
            // The stopwatch wraps the whole modify operation and logs it under the uri text as
            // received.
            using (var sw = new NorneniaStopWatch(_sw, "uri {uri}", itemTextUri))
            {
                var modifyUser = CurrentNorneniaUser;
                // If ExpandEidUri rewrites the parsed uri, itemTextUri is replaced with the string
                // form of the expanded uri.
                var modifyNorneniaUriWithEid = CreateItemUri(itemTextUri, false, true, "DocumentModify");
                if (ExpandEidUri(ref modifyNorneniaUriWithEid))
                {
                    itemTextUri = (string)modifyNorneniaUriWithEid;
                }
                // The uri EID and the document EID are reconciled. A uri without an EID takes
                // webDoc.Eid, and a webDoc without text EID takes the uri's EID. When both are
                // present but differ, for example one naming version 2 and the other version 3, an
                // exception is thrown.
                if (!modifyNorneniaUriWithEid.HasEid)
                {
                    modifyNorneniaUriWithEid.Eid = webDoc.Eid;
                }
                else if (string.IsNullOrEmpty(webDoc.EidText))
                {
                    webDoc.Eid = modifyNorneniaUriWithEid.Eid;
                }
                else if(webDoc.Eid != null)
                {
                    if (modifyNorneniaUriWithEid.Eid != webDoc.Eid)
                    {
                        throw new ApplicationException("Internal modify error eid's does not match");   //should never happen
                    }
                }
                // Authorization passes the document's Desc properties and runs before any
                // connection or transaction is opened.
                SecurityManager.AuthorizeDocument(modifyUser, DocumentAcl.Modify, modifyNorneniaUriWithEid, webDoc.Desc);
                webDoc.Desc = SecurityPart(webDoc.Desc);
                var client = FindClientHost();
                var archive = NorneniaArchiveHelper.ConnectForUser(modifyUser, client);
                PrepareArchiveOptionsRetentions(archive, options);
                // userName stays null unless a user other than the cloud sync user modifies a
                // cloud-filled document. In that case UpdateWorkspaceName is called below, before
                // the commit.
                NorneniaUser userName = null;
                // This method owns its connection and transaction. Everything below, including the
                // cloud info changes and the fulltext requests, is committed together at the end.
                using (var dbConn = ConfigurationFileManager.NorneniaDbConnection)
                {
                    using (var dbTran = dbConn.BeginTransaction())
                    {
                        using NorneniaDBCommand cmdTriggerDoc = HierarchyModule.DataAccess.CmdGetSetFtTriggerState(dbTran, dbConn);
                        {
                            // The archive is bound to the archive named in the uri's EID, not to a
                            // hierarchy lookup.
                            archive.SetDbConnection(modifyNorneniaUriWithEid.Eid.Archive, dbConn, dbTran);
                            using (var writer = new NorneniaArchiveWcf(_fileCache, archive))
                            {
                                // By this point webDoc.Eid matches the uri EID, so the document is
                                // retrieved and checked out under that EID.
                                IDocument archiveDoc = archive.Retrieve(webDoc.Eid);
                                using (var ac = new AutoCheckOut(webDoc.Eid, archiveDoc, archive))
                                {
                                    // The trigger is switched off only after checkout succeeded,
                                    // and it is switched back on before the checkout scope ends.
                                    cmdTriggerDoc.SetParamValue("@user_id", modifyUser.Id.Value);
                                    cmdTriggerDoc.SetParamValue("@disable_fulltext_trigger", true);
                                    cmdTriggerDoc.ExecuteNonQuery();
                                    // The modification type is checked against the stored document
                                    // before webDoc is written onto it.
                                    CheckModificationType(webDoc, archiveDoc);
                                    List<NameValue> navList = new List<NameValue>();
                                    // navList collects name/value pairs from the writer. TryCreate
                                    // derives cloud sync info from them, and a null result leaves
                                    // the cloud tables untouched.
                                    writer.SetNorneniaDocumentToDocument(webDoc, archiveDoc, options, ref navList);
                                    var cloud = CloudSyncO365.TryCreate(navList);
                                    if (cloud != null)
                                    {
                                        var dataAccess = new DataAccess(ConfigurationFileManager.NorneniaDbSchema);
                                        // Filled cloud info is added if absent and the document is
                                        // marked synced. Unfilled info removes the stored OData
                                        // info and marks the document not synced.
                                        if (cloud.IsFilled)
                                        {
                                            int sts = dataAccess.AddCloudInfoIfDoesNotExist(dbConn, dbTran, modifyNorneniaUriWithEid.Eid, cloud);
                                            if (string.Equals(modifyUser.Name, CloudSyncO365.UserName))
                                            {
                                                // Skip checkin because System.Runtime.InteropServices.COMException
                                                // -2146233088: The object has been deleted.
                                                // This is not a consistent state for the document because the document has been changed 
                                                //   and the SaveFolder allow later resurrecting of the deleted document by checkin
                                                //   (un-delete will not work in future or at least requires more massaging...).
                                                ac.KeepCheckedOut();
                                            }
                                            else
                                            {
                                                // Different user -> allow next modify to kick out CloudSyncO365.UserName from checkin by this modify -> this user is now actual owner.
                                                userName = GetUserByNameWithCache(CloudSyncO365.UserName);
                                            }
                                            // The true flag is passed after the cloud info was
                                            // added, and both checkout branches reach this line.
                                            dataAccess.UpdateODataLastSyncNoOwnership(archiveDoc, true);
                                        }
                                        else
                                        {
                                            int sts = dataAccess.RemoveODataInfo(dbConn, dbTran, modifyNorneniaUriWithEid.Eid);
                                            dataAccess.UpdateODataLastSyncNoOwnership(archiveDoc, false);
                                        }
                                    }

                                    // The document is written while still checked out. The
                                    // returned EID is not used further, because the fulltext
                                    // requests use the uri EID.
                                    EID archiveEid = archive.Archive(archiveDoc);

                                    // The IntraFind request always uses the Modify action here,
                                    // because this path only updates existing documents.
                                    if (ConfigurationFileManager.IndexIntraFind)
                                    {
                                        var services = HierarchyModule.HierarchyModule.GetServices();
                                        var eidsCopy = new StringCollection();
                                        eidsCopy.Add(modifyNorneniaUriWithEid.TextEid);
                                        services.CreateDocumentFulltextRequest(
                                            eidsCopy, modifyNorneniaUriWithEid.ShortItemUrl, FtRequestActionType.Modify, true, dbConn, dbTran);
                                    }
                                    if (ConfigurationFileManager.IndexElasticSearch)
                                    {
                                        HierarchyModule.HierarchyModule.GetServices().InsertFTRequest(modifyNorneniaUriWithEid,
                                            false, IndexAction.Index, null, dbConn, dbTran);
                                    }
                                    // The trigger is switched back on while the command is still
                                    // open and before the transaction is committed.
                                    cmdTriggerDoc.SetParamValue("@user_id", modifyUser.Id.Value);
                                    cmdTriggerDoc.SetParamValue("@disable_fulltext_trigger", false);
                                    var resCmdTriggerDoc = cmdTriggerDoc.ExecuteNonQuery();
                                }
                            }
                            // The workspace name is updated after the writer and checkout scopes
                            // have closed, but inside the same transaction.
                            if (userName != null)
                            {
                                UpdateWorkspaceName(dbConn, dbTran, modifyNorneniaUriWithEid.Eid, userName, client);
                            }
                            // The security cache for the uri is cleared only after a successful
                            // commit.
                            dbTran.Commit();
                            SecurityManager.CacheClearSecurity((string)modifyNorneniaUriWithEid);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Method list storage schemes for archive, repositiory, archive unit with from url is passed. If scheme couldn't be obtained from item url, default repositiory is used.
        /// </summary>
        /// <param name="itemTextUri"></param>
        /// <returns></returns>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public List<StorageSchemeInfo> DocumentListStorageSchemes(string itemTextUri)
        {
            using (var sw = new NorneniaStopWatch(_sw, "uri {uri}", itemTextUri))
            {
                var user = CurrentNorneniaUser;
                // OriginalItemURI is parsed from the text, so the repository lookup uses that uri
                // rather than the raw text.
                ItemURI iuri = new ItemUriUtil(itemTextUri).OriginalItemURI();
                // Zero marks that no archive was found. It survives to the check below when both
                // the lookup and the fallback fail.
                short archiveId = 0;
                short repoUnit = 0;
                try
                {
                    // Repository lookup may throw for uris that don't resolve. The exception is
                    // logged at info level and not rethrown.
                    var location = HierarchyModule.HierarchyModule.GetServices().GetDocumentRepositoryCheckEid(iuri, null);
                    archiveId = location.archiveID;
                    repoUnit = (short)location.archiveUnitID;
                }
                catch (Exception ex)
                {
                    _log.InfoFormat("Schemes for {0} cant be found {1}", itemTextUri, ex.Message);
                    // report can't be locate
                    if (iuri.HierarchyID != 0)
                    {
                        // The fallback walks the folder hierarchy levels in ascending LevelID and
                        // takes the repository of the first level that has a document level. For
                        // example, with levels 1, 2 and 3 where only 2 and 3 have one, level 2
                        // wins.
                        var levels = HierarchyModule.HierarchyModule.GetServices().GetAllFolderHierarchyLevels(iuri.HierarchyID);
                        foreach (HierarchyModule.HierarchyLevel hLevel in levels.OrderBy(x => x.LevelID))
                        {
                            if (hLevel.HasDocumentLevel)
                            {
                                var documentLevel = hLevel.DocumentLevel;
                                archiveId = documentLevel.Repository.archiveID;
                                repoUnit = (short)documentLevel.Repository.archiveUnitID;
                                break;
                            }
                        }
                    }
                }
                // An unresolved location, such as a failed lookup with HierarchyID 0, yields an
                // empty list instead of an error.
                if (archiveId == 0)
                {
                    return new List<StorageSchemeInfo>();
                }
                var archive = NorneniaArchiveHelper.ConnectForUser(user, FindClientHost());
                // Schemes are read through an archive connection opened for the current user, for
                // the resolved archive and unit.
                return archive.ListStorageSchemes(archiveId, repoUnit).ToList();
            }
        }
        /// <summary>
        /// Method lists the user properties of the document table of the repository the item url belongs to, with their database types and sizes.
        /// </summary>
        /// <param name="itemTextUri"></param>
        /// <returns></returns>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public List<NameValueEx> DocumentListProperties(string itemTextUri)
        {
            using (var sw = new NorneniaStopWatch(_sw, "uri {uri}", itemTextUri))
            {
                var user = CurrentNorneniaUser;
                // A plain ItemURI is built here, unlike the storage scheme listing, and a failed
                // repository lookup is not caught.
                ItemURI iuri = new ItemURI(itemTextUri);
                var location = HierarchyModule.HierarchyModule.GetServices().GetDocumentRepositoryCheckEid(iuri, null);
                var archive = NorneniaArchiveHelper.ConnectForUser(user, FindClientHost());
                // The table name comes from the Desc of the table info returned for the resolved
                // archive and unit.
                var tableName = archive.GetTableName(location.archiveID, (short)location.archiveUnitID).Desc;
                // The template document is used only for its UserProps keys, which filter the
                // table columns.
                IDocument doc = archive.DocTemplate(location.archiveID, (short)location.archiveUnitID);
                var props = new List<NameValueEx>();
                // Columns are read over a connection obtained from the archive for this archive
                // id, and it is disposed after the loop.
                using (var conn = archive.GetDbConnection(location.archiveID))
                {
                    foreach (ColumnInfo ci in conn.ReadTableColums(null, tableName))
                    {
                        // Only columns whose names are user property keys of the template are
                        // returned. Any other column of the table is skipped.
                        if (doc.UserProps.ContainsKey(ci.Name))
                        {
                            NameValueEx propInfo = new NameValueEx();
                            propInfo.Name = ci.Name;
                            propInfo.DbType = ci.DataType;
                            // Len1 becomes the length or the precision depending on LenType, and
                            // Len2 becomes the scale only for PRECISION_SCALE. Any other LenType
                            // leaves all three size fields unset.
                            switch (ci.LenType)
                            {
                                case LenType.LEN1:
                                    propInfo.DataLength = ci.Len1;
                                    break;
                                case LenType.PRECISION:
                                    propInfo.DataPrecision = ci.Len1;
                                    break;
                                case LenType.PRECISION_SCALE:
                                    propInfo.DataPrecision = ci.Len1;
                                    propInfo.DataScale = ci.Len2;
                                    break;
                            }
                            props.Add(propInfo);
                        }
                    }
                }
                return props;
            }
        }
        /// <summary>
        /// Makes the version given in the uri the current version of the document. It returns true
        /// when the document changed, and false when the version is 0 or already current. It throws
        /// when the uri has no EID or its hierarchy level is not a document level.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool DocumentRestoreVersion(string documentItemUriOrLinkWithVersion, ArchiveOptions options = null)
        {
            NorneniaUser user = CurrentNorneniaUser;
            // The uri may carry a version, and EidVersion selects which stored version is copied.
            ItemURI iuri = new ItemUriUtil(documentItemUriOrLinkWithVersion).OriginalItemURI();
            if( !iuri.HasEid)
            {
                throw new ArgumentException("Uri does not contains destination archive EID: " + documentItemUriOrLinkWithVersion);
            }
            // Version 0 returns false before any connection is opened.
            if (iuri.EidVersion == 0)
            {
                return false;
            }
            var hierarchyModule = HierarchyModule.HierarchyModule.Instance;
            // The hierarchy level supplies the repository archive that the archive is bound to
            // below, so it must be a document level.
            HierarchyModule.HierarchyLevel hlevel = hierarchyModule.GetHierarchyLevel(iuri.HierarchyID, iuri.LevelID);
            if (!hlevel.HasDocumentLevel)
            {
                throw new ArgumentException("Hierarchy level is not document type, version can't be set: " + documentItemUriOrLinkWithVersion);
            }
            bool contentVersionIsAlreadySet;
            // These using declarations dispose the connection and transaction when the method
            // returns.
            using var dbConn = ConfigurationFileManager.NorneniaDbConnection;
            using var dbTran = dbConn.BeginTransaction();
            using (NorneniaDBCommand cmdTriggerDoc = HierarchyModule.DataAccess.CmdGetSetFtTriggerState(dbTran, dbConn))
            {
                using (var sm = new workplace.AccessControlModule.SecurityManager(dbConn, dbTran))
                {
                    var archive = NorneniaArchiveHelper.ConnectForUser(user, FindClientHost());
                    // RawMode is switched on for this archive before it is bound to the
                    // repository's archive in the shared transaction.
                    archive.RawMode = true;
                    archive.SetDbConnection(hlevel.DocumentLevel.Repository.archiveID, dbConn, dbTran);
                    PrepareArchiveOptionsRetentions(archive, options);
                    // Both Read and Modify rights are required, and authorization runs on the same
                    // connection and transaction as the restore.
                    sm.AuthorizeDocument(user, iuri, new List<DocumentAcl> { DocumentAcl.Read, DocumentAcl.Modify }, true, new List<NameValue>());
                    DisableFulltextTrigger(user, cmdTriggerDoc);
                    contentVersionIsAlreadySet = CopyDocVersionToCurrentdocVersion(archive, iuri, options);
                    // Fulltext requests are queued only when the copy actually replaced the
                    // current version.
                    if (!contentVersionIsAlreadySet)
                    {
                        if (ConfigurationFileManager.IndexIntraFind)
                        {
                            var eidsCopy = new StringCollection();
                            eidsCopy.Add(iuri.Eid.TextEid);
                            var r = hierarchyModule.CreateDocumentFulltextRequest(
                                eidsCopy, iuri.ShortItemUrl, FtRequestActionType.Modify, true, dbConn, dbTran);
                        }
                        if (ConfigurationFileManager.IndexElasticSearch)
                        {
                            hierarchyModule.InsertFTRequest(iuri, false, IndexAction.Index, null, dbConn, dbTran);
                        }
                    }
                    // The trigger is switched back on before the commit, whether or not anything
                    // was copied.
                    EnableFulltextTrigger(user, cmdTriggerDoc);
                    dbTran.Commit();
                }
            }
            // The flag is read after the transaction scope ends and inverted into the return
            // value.
            if (contentVersionIsAlreadySet)
            {
                return false;   // was not changed
            }
            return true;
        }

        /// <summary>
        /// Queues an index request only when IndexElasticSearch is set. The uri is rebuilt from its
        /// string form, and null is passed for the connection and transaction.
        /// </summary>
        public static void InsertFTRequest(ItemURI itemUri, IndexAction action)
        {
            if (ConfigurationFileManager.IndexElasticSearch)
            {
                ItemURI itemUriCopy = new ItemURI((string)itemUri);
                HierarchyModule.HierarchyModule.Instance.InsertFTRequest(itemUriCopy, false, action, null, null, null);
            }
        }

        /// <summary>
        /// Sets the trigger-off parameters for the given user and executes the command. It mirrors
        /// the inline sequence used by the other write paths.
        /// </summary>
        private static void DisableFulltextTrigger(NorneniaUser user, NorneniaDBCommand cmdTriggerDoc)
        {
            cmdTriggerDoc.SetParamValue("@user_id", user.Id.Value);
            cmdTriggerDoc.SetParamValue("@disable_fulltext_trigger", true);
            int result = cmdTriggerDoc.ExecuteNonQuery();
        }
        /// <summary>
        /// Counterpart of DisableFulltextTrigger, executing the same command with the flag set to
        /// false.
        /// </summary>
        private static void EnableFulltextTrigger(NorneniaUser user, NorneniaDBCommand cmdTriggerDoc)
        {
            cmdTriggerDoc.SetParamValue("@user_id", user.Id.Value);
            cmdTriggerDoc.SetParamValue("@disable_fulltext_trigger", false);
            int result = cmdTriggerDoc.ExecuteNonQuery();
        }
        /// <summary>
        /// Retrieves both the requested version and the current document. If their version numbers
        /// match, it returns true and writes nothing. Otherwise, under AutoCheckOut, it replaces
        /// the current contents with copies of the old version's contents, overwrites each user
        /// property by name, and archives. For example, with current version 5 and requested 3, the
        /// contents and properties of version 3 are written as the new current state, and false is
        /// returned.
        /// </summary>
        private bool CopyDocVersionToCurrentdocVersion(INorneniaArchive archive, ItemURI iuri, ArchiveOptions options = null)
         {
            IDocument archiveConVersityDoc = archive.Retrieve(iuri.Eid, iuri.EidVersion);
            var archiveDoc = archive.Retrieve(iuri.Eid);
            if( archiveDoc.Version == iuri.EidVersion)
            {
                return true;    // nothing was changed!
            }
            using (var ac = new AutoCheckOut(iuri.Eid, archiveDoc, archive))
            {
                using (Utils.DisposableList<FileOut> foList = new Utils.DisposableList<FileOut>()) // because we will use archive to copy a content, we need to keep io open!
                {
                    // Current contents are cleared first, so only the old version's copied
                    // contents remain.
                    archiveDoc.Contents.Clear();
                    // Retention and storage scheme come from the options. With null options the
                    // retention months are null and the scheme id is 0.
                    archiveDoc.ExplicitRetentionTimeMonths = options?.ExplicitRetentionTimeMonths;
                    archiveDoc.ExplicitStorageSchemeId = options?.ExplicitStorageSchemeId ?? 0;
                    foreach (var con in archiveConVersityDoc.Contents)
                    {
                        // Each content is copied into the document's own archive and archive unit
                        // before being added to the current document.
                        var copyCon = archive.CopyContent(con, iuri.Eid.Archive, iuri.Eid.ArchiveUnit, true);
                        archiveDoc.Contents.Add(copyCon);
                    }
                    foreach( var p in archiveConVersityDoc.UserProps.Values)
                    {
                        // Each user property of the old version is looked up by name in the
                        // current document and set from the old value.
                        archiveDoc.UserProps[p.Name].SetValue(p.Value, true);
                    }
                    EID archiveEid = archive.Archive(archiveDoc);
                }
            }
            // False signals that a copy was written. The caller then queues fulltext requests and
            // reports success.
            return false;   // correctly done
        }
    }
}
