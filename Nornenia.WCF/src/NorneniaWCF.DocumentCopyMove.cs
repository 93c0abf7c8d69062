/*
 * Exposes service operations that copy one or many archived documents into a hierarchy folder, or
 * move one document there, each inside one database transaction. The public operations resolve the
 * target folder's hierarchy level and open a connection, a transaction, a full-text trigger
 * command and a SecurityManager. They then bind the user's archive to the target repository and
 * call CopyOneDocument or MoveOneDocument. Those helpers check permissions, build the new property
 * set, write to the archive, relink the hierarchy table and queue full-text index requests, all on
 * the same connection and transaction. The full-text trigger is switched off for the user before
 * the work and back on after it, and Commit comes last, so an exception leaves the transaction
 * uncommitted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Specialized;
using System.Data;
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Web;
using System.Web;
using workplace.server.usermodule;
using workplace.AccessControlModule;
using inPoint.Common;
using HierarchyModule;
using Arch=Nornenia.Archive;
using Nornenia.Archive.Common;
using Nornenia.Archive.API;
using Nornenia.Archive;
using Nornenia.API;
using Nornenia.API.Fulltext;
using Nornenia.DB; using static Nornenia.DB.DBAccess;
using Nornenia.Conversion.Service.Contract;
using inPoint.Fulltext.API;
using log4net;
using Nornenia.Security;
using Nornenia.Unify.Common;
using wpcommon;
using Services = HierarchyModule.Services;

namespace Nornenia.WCF
{
    public partial class NorneniaWCF : INorneniaWCF, INorneniaWCFinternal
    {
       /// <summary>
       /// Copies one document into the target folder and returns the short URL of the copy. That
       /// URL keeps the target folder's path but carries the new EID issued by the archive. When
       /// newWebDoc is given, its property list is used instead of the source's own properties.
       /// </summary>
       [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string DocumentCopy(string sourceDocumentItemURI, string targetFolderItemURI, NorneniaDocument newWebDoc, ArchiveOptions options = null)
        {
            NorneniaUser norneniaUser = CurrentNorneniaUser;
            ItemURI targetFolderItemURIObj = new ItemUriUtil(targetFolderItemURI).OriginalItemURI("sourceDocumentItemURI");
            HierarchyLevel targetLevelInfo = HierarchyModule.HierarchyModule.Instance.GetHierarchyLevel(targetFolderItemURIObj.HierarchyID, targetFolderItemURIObj.LevelID);
            // The target level must have a document level, because that level's repository archive
            // ID and archive unit ID decide where the copy is stored.
            if (!targetLevelInfo.HasDocumentLevel) {
                throw new ArgumentException("Invalid targetFolderItemURI, no document level found");
            }

            using (NorneniaDBConnection conn = wpcommon.ConfigurationFileManager.NorneniaDbConnection) {
                using (IDbTransaction transaction = conn.BeginTransaction()) {
                    using (NorneniaDBCommand ftTriggerSet = HierarchyModule.DataAccess.CmdGetSetFtTriggerState(transaction, conn)) {
                        using (SecurityManager security = new SecurityManager(conn, transaction)) {

                            // Binding the archive to this connection and transaction puts the
                            // archive writes in the same transaction as the hierarchy and
                            // full-text rows written later.
                            INorneniaArchive arch = NorneniaArchiveHelper.ConnectForUser(norneniaUser, FindClientHost());
                            arch.SetDbConnection(targetLevelInfo.DocumentLevel.Repository.archiveID, conn, transaction);

                            UseArchiveOptions(arch, options);

                            ItemURI sourceDocumentItemURIObj = new ItemUriUtil(sourceDocumentItemURI).OriginalItemURI("sourceDocumentItemURI");
                            // A source URI without an EID names no document, so the copy stops
                            // here before any row is written.
                            if (!sourceDocumentItemURIObj.HasEid)
                            {
                                throw new ArgumentException(String.Format("ItemUri '{0}' is not a valid document uri!", sourceDocumentItemURI));
                            }

                            // Disable the full-text trigger for this user while the copy writes
                            // rows; CopyOneDocument queues its own full-text requests.
                            ftTriggerSet.SetParamValue(HierarchyModule.SqlFieldNames.USER_ID, norneniaUser.Id.Value);
                            ftTriggerSet.SetParamValue(HierarchyModule.SqlFieldNames.FT_TRIGGER_DISABLE, true);
                            ftTriggerSet.ExecuteNonQuery();

                            ItemURI retItemUri = CopyOneDocument(norneniaUser, arch, security, sourceDocumentItemURIObj, targetFolderItemURIObj, targetLevelInfo.DocumentLevel.Repository.archiveID, (short)targetLevelInfo.DocumentLevel.Repository.archiveUnitID, conn, transaction, newWebDoc, options);

                            // Re-enable the trigger before committing. This step is skipped if the
                            // copy throws, but it runs on the same transaction, which is then left
                            // uncommitted.
                            ftTriggerSet.SetParamValue(HierarchyModule.SqlFieldNames.USER_ID, norneniaUser.Id.Value);
                            ftTriggerSet.SetParamValue(HierarchyModule.SqlFieldNames.FT_TRIGGER_DISABLE, false);
                            ftTriggerSet.ExecuteNonQuery();

                            transaction.Commit();
                            return retItemUri.ShortUrl;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies one authorized document into the target folder within the caller's transaction
        /// and returns the target folder URI with the new EID. It is shared by DocumentCopy and
        /// DocumentCopyMultiple.
        /// </summary>
        ItemURI CopyOneDocument(NorneniaUser norneniaUser, INorneniaArchive arch, SecurityManager security, ItemURI sourceDocumentItemURIObj, ItemURI targetFolderItemURIObj, short repositoryId, 
			                        short archiveUnitId, NorneniaDBConnection conn, IDbTransaction transaction, NorneniaDocument newWebDoc = null, ArchiveOptions options = null)
        {
	        // A copy only needs Read on the source, whereas a move needs Delete (see
	        // prepareDocDesc).
	        var sourceDocLink = security.AuthorizeDocument(norneniaUser, sourceDocumentItemURIObj, DocumentAcl.Read);
	        List<NameValue> updDescValues = null;
	        // Without newWebDoc, the copy inherits every user property of the source as name/value
	        // pairs; with it, newWebDoc.Desc replaces that list entirely.
	        if (newWebDoc == null) {
		        updDescValues = arch.RetrieveDesc(sourceDocumentItemURIObj.Eid).UserProps.Select(pair => new NameValue(pair.Key, pair.Value.Value)).ToList();
            } else {
		        updDescValues = newWebDoc.Desc;
	        }
	        // Create permission on the target folder is checked against the property list the copy
	        // will carry.
	        DocumentLink targetFolderDocLink = security.AuthorizeDocument(norneniaUser, targetFolderItemURIObj, DocumentAcl.Create, updDescValues);
            // The target folder's ACL ID and assignment type are folded into the property list, so
            // the copy's properties carry the target's ACL data rather than the source's.
            updDescValues = UpdateDescValues(updDescValues, targetFolderDocLink.AclId, targetFolderDocLink.AclAssignmentType, true);

            updDescValues = UpdateDescOwnerId(norneniaUser, updDescValues, arch, sourceDocumentItemURIObj, targetFolderItemURIObj.ToString(), conn, transaction);

            IEnumerable<DescValue> rnDesc = updDescValues.Select(desc => (DescValue)desc);

	        // docOptions stays null when no options were passed; only the explicit storage scheme
	        // ID and retention months are forwarded to the archive.
	        DocumentArchiveOptions docOptions = null;
	        if (options != null) {
		        docOptions = new DocumentArchiveOptions() {
			        ExplicitStorageSchemeId = options.ExplicitStorageSchemeId,
			        ExplicitRetentionTimeMonths = options.ExplicitRetentionTimeMonths
                };
            }

            // The archive copies the source EID into the target repository and archive unit and
            // returns the EID of the new document.
            EID targeteid = arch.CopyDocument(sourceDocumentItemURIObj.Eid, repositoryId, archiveUnitId, rnDesc, docOptions);

	        // insert document link in hierarchy table
	        var hashIds = new List<string> { targeteid.TextEid };
	        // The new EID is linked under the target folder in the hierarchy table; the two flags
	        // here are false, true, the reverse of MoveOneDocument's call.
	        HierarchyModule.HierarchyModule.Instance.InsertDocumentToHierarchy(norneniaUser, targetFolderItemURIObj, hashIds, conn, transaction, false, true);

	        // Refresh full text source
	        if (wpcommon.ConfigurationFileManager.IndexIntraFind) {
		        Services services = HierarchyModule.HierarchyModule.GetServices();
		        StringCollection eidTexts = new StringCollection();
		        eidTexts.Add(targeteid.TextEid);
		        bool ret = services.CreateDocumentFulltextRequest(eidTexts, targetFolderItemURIObj.ShortItemUrl, FtRequestActionType.Write, true, conn, transaction);
	        }

            if (wpcommon.ConfigurationFileManager.IndexElasticSearch) {
                var tmpItemUri = targetFolderItemURIObj.Clone();
                tmpItemUri.Eid = targeteid;
                HierarchyModule.HierarchyModule.GetServices().InsertFTRequest(tmpItemUri, false, IndexAction.Write, null, conn, transaction);
            }

            // The result is the target folder URI with the new EID, e.g. folder path plus the
            // copy's EID.
            return new ItemURI(targetFolderItemURIObj) {Eid = targeteid};
        }

        /// <summary>
        /// Moves a document without giving it a new EID. The same EID is archived again with the
        /// target's properties, linked under the target folder and unlinked from the source, and
        /// its index entries are rewritten.
        /// </summary>
        void MoveOneDocument(NorneniaUser norneniaUser, INorneniaArchive arch, SecurityManager security, ItemURI sourceDocumentItemURIObj, ItemURI targetFolderItemURIObj, 
			                        NorneniaDBConnection conn, IDbTransaction transaction, NorneniaDocument newWebDoc = null) {

			IDocument archDoc = prepareDocDesc(norneniaUser, arch, security, sourceDocumentItemURIObj, targetFolderItemURIObj, conn, transaction, newWebDoc);

	        // AutoCheckOut wraps the Archive call on the source EID; archDoc is the retrieved
	        // source document with its properties already edited by prepareDocDesc.
	        using (new AutoCheckOut(sourceDocumentItemURIObj.Eid, archDoc, arch)) {
		        var eid = arch.Archive(archDoc);
	        }

            var hlib = HierarchyModule.HierarchyModule.Instance;
            var services = HierarchyModule.HierarchyModule.GetServices();
            // The DBContext is built over the caller's connection and transaction; the outer
            // transaction is still committed by DocumentMove.
            using (DBContext dbContext = DBContext.CreateExternalDBContext(conn, transaction)) {
                // re-target the hierarchy links
                hlib.InsertDocumentToHierarchy(norneniaUser, targetFolderItemURIObj, new List<string> {sourceDocumentItemURIObj.TextEid}, conn, transaction, true, false);
                // delete source link to hierarchy table
                hlib.DeleteDocumentLink(norneniaUser, sourceDocumentItemURIObj, conn, transaction);

                // Target folder URI plus the unchanged source EID gives the document's address
                // after the move, which UpdateAfterMove and the write index requests use.
                var newItemUri = targetFolderItemURIObj.Clone();
                newItemUri.Eid = sourceDocumentItemURIObj.Eid;
                var currentUser = security.CurrentUser;
                hlib.UpdateAfterMove(currentUser, null, sourceDocumentItemURIObj, newItemUri, dbContext, dbContext);
                dbContext.Commit();

                // Refresh full text source
                if (wpcommon.ConfigurationFileManager.IndexIntraFind) {
                    StringCollection sourceEidTexts = new StringCollection();
                    sourceEidTexts.Add(sourceDocumentItemURIObj.TextEid);
                    var retDelete = services.CreateDocumentFulltextRequest(sourceEidTexts, sourceDocumentItemURIObj.ShortItemUrl, FtRequestActionType.Delete, true, conn, transaction);
                    StringCollection newEidTexts = new StringCollection();
                    newEidTexts.Add(sourceDocumentItemURIObj.TextEid);
                    var retWrite = services.CreateDocumentFulltextRequest(newEidTexts, newItemUri.ShortItemUrl, FtRequestActionType.Write, true, conn, transaction);
                }
                // Elasticsearch gets the same pair: delete under the source URI, write under the
                // new URI.
                if (wpcommon.ConfigurationFileManager.IndexElasticSearch) {
                    services.InsertFTRequest(sourceDocumentItemURIObj, false, IndexAction.Delete, null, conn, transaction);
                    services.InsertFTRequest(newItemUri, false, IndexAction.Write, null, conn, transaction);
                }
            }
	    }

	    /// <summary>
	    /// Returns the source document with its user properties rewritten for the target folder and
	    /// its name adjusted for the target; nothing is written to the archive here.
	    /// </summary>
	    Arch.IDocument prepareDocDesc(NorneniaUser norneniaUser, INorneniaArchive arch, SecurityManager security, ItemURI sourceDocumentItemURIObj, ItemURI targetFolderItemURIObj,
		                        NorneniaDBConnection conn, IDbTransaction transaction, NorneniaDocument newWebDoc = null) {
			
	        // A move takes the document out of its source folder, so Delete permission on the
	        // source is required.
	        var sourceDocumentLink = security.AuthorizeDocument(norneniaUser, sourceDocumentItemURIObj, DocumentAcl.Delete);
	        IDocument retDoc = arch.Retrieve(sourceDocumentItemURIObj.Eid);

	        var updAttrib = retDoc.UserProps.Select(pair => new NameValue(pair.Key, pair.Value.Value)).ToList();
	        // When newWebDoc is given, ABLAGEFRIST and any name listed in AdditionalProperties are
	        // dropped from the source values before newWebDoc.Desc is appended; other source
	        // values remain alongside the new ones.
	        if (newWebDoc != null) {
		        updAttrib.RemoveAll(nv => nv.Name == Nornenia.HolidayCore.Adapter.PropertyNames.ABLAGEFRIST 
		                                  || (wpcommon.ConfigurationFileManager.AdditionalProperties != null && wpcommon.ConfigurationFileManager.AdditionalProperties.Contains(nv.Name))
		        );
                updAttrib.AddRange(newWebDoc.Desc);
	        }
	        DocumentLink targetFolderDocumentLink = security.AuthorizeDocument(norneniaUser, targetFolderItemURIObj, DocumentAcl.Create,updAttrib);

            // The target folder's ACL ID and assignment type are folded into the list, as in
            // CopyOneDocument.
            updAttrib = UpdateDescValues(updAttrib, targetFolderDocumentLink.AclId, targetFolderDocumentLink.AclAssignmentType, true);

            // Syncs retDoc's properties to updAttrib. Each existing key except STORE_SCHEME_ID
            // gets the first case-insensitive match from updAttrib, or is removed when none
            // exists, and names found only in updAttrib are never added. Example: keys A, B, C
            // with updAttrib holding A and C gives A updated, B removed and i stepped back, so C
            // is still visited.
            for (int i = 0; i < retDoc.UserProps.Keys.Count; i++) {
                // The key list is rebuilt on every pass, so after a Remove the next key shifts
                // down to the current index, which is then visited again.
                var name = retDoc.UserProps.Keys.ToList()[i];
                // The storage scheme property keeps its value even when updAttrib lacks it.
                if (!string.Equals(name, Nornenia.Archive.Common.DescNames.STORE_SCHEME_ID, StringComparison.InvariantCultureIgnoreCase)) {
                    var nameValue = updAttrib.FirstOrDefault(nv => string.Equals(nv.Name, name, StringComparison.InvariantCultureIgnoreCase));
                    if (nameValue != null) {
                        retDoc.UserProps[name].Value = nameValue.Value;
                    } else {
                        bool ret = retDoc.UserProps.Remove(name);
                        if (ret) {
                            i--;
                        }
                    }
                }
            }
            // A null document name is validated as an empty string.
            object docNameObj = retDoc.UserProps[Nornenia.Archive.Common.DescNames.OBJECT_NAME].Value;
	        var nameFormat = ElementFormat.GetCompleteDefaultElementFormat();
	        // The name length limit comes from the complete default element format.
	        int namelengthlimit = ConvertNameformatToInt(false, nameFormat);
	        NameUnique nameTestCreate = ValidateDocumentNameForCreate(new ItemUriUtil(targetFolderItemURIObj), docNameObj == null ? "" : docNameObj.ToString(), namelengthlimit, conn, transaction);
	        // When the check returns a result whose FoundItemUri differs from the target folder
	        // URI (compared case-insensitively), the recommended name replaces the document name.
	        if (nameTestCreate != null) {
		        if (!string.Equals(nameTestCreate.FoundItemUri, targetFolderItemURIObj.ToString(), StringComparison.InvariantCultureIgnoreCase)) {
			        // Change name in  attribute list...
			        retDoc.UserProps[Nornenia.Archive.Common.DescNames.OBJECT_NAME].Value = nameTestCreate.RecommendedName;
		        }
	        }
			return retDoc;
	    }

	    /// <summary>
	    /// Moves one document into the target folder and returns the target folder's short URL
	    /// carrying the document's unchanged EID. Unlike DocumentCopy, the source must verify as a
	    /// document that is not a document link, and the whole call is wrapped in a
	    /// NorneniaStopWatch on _slog.
	    /// </summary>
	    [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string DocumentMove(string sourceDocumentItemURI, string targetFolderItemURI, NorneniaDocument newWebDoc, ArchiveOptions options = null)
        {
	        using (new NorneniaStopWatch(_slog, "NorneniaWCF.DocumentMove", sourceDocumentItemURI, targetFolderItemURI)) {
		        NorneniaUser norneniaUser = CurrentNorneniaUser;
		        ItemURI sourceDocumentItemURIObj = new ItemUriUtil(sourceDocumentItemURI)
			                                                .VerifyDocument("sourceDocumentItemURI")
			                                                .VerifyNoDocumentLink("sourceDocumentItemURI")
			                                                .OriginalItemURI("sourceDocumentItemURI");
		        ItemURI targetFolderItemURIObj = new ItemUriUtil(targetFolderItemURI).OriginalItemURI("sourceDocumentItemURI");
		        HierarchyLevel targetLevelInfo = HierarchyModule.HierarchyModule.Instance.GetHierarchyLevel(targetFolderItemURIObj.HierarchyID,
		                                                                                                   targetFolderItemURIObj.LevelID);
		        if (!targetLevelInfo.HasDocumentLevel) {
			        throw new ArgumentException("Invalid targetFolderItemURI, no document level found");
		        }
		        
		        // A source URI without an EID is rejected before any connection is opened.
		        if (!sourceDocumentItemURIObj.HasEid) {
			        throw new ArgumentException(String.Format("ItemUri '{0}' is not a valid document uri!", sourceDocumentItemURIObj));
		        }

		        using (NorneniaDBConnection conn = wpcommon.ConfigurationFileManager.NorneniaDbConnection) {
			        using (IDbTransaction transaction = conn.BeginTransaction()) {
				        using (NorneniaDBCommand ftTriggerSet = HierarchyModule.DataAccess.CmdGetSetFtTriggerState(transaction, conn)) {
					        using (SecurityManager security = new SecurityManager(conn, transaction)) {

						        INorneniaArchive arch = NorneniaArchiveHelper.ConnectForUser(norneniaUser, FindClientHost());
						        arch.SetDbConnection(targetLevelInfo.DocumentLevel.Repository.archiveID, conn, transaction);

						        UseArchiveOptions(arch, options);

						        // Disable the full-text trigger for this user during the move;
						        // MoveOneDocument queues its own delete and write requests.
						        ftTriggerSet.SetParamValue(HierarchyModule.SqlFieldNames.USER_ID, norneniaUser.Id.Value);
						        ftTriggerSet.SetParamValue(HierarchyModule.SqlFieldNames.FT_TRIGGER_DISABLE, true);
						        int retSetParam = ftTriggerSet.ExecuteNonQuery();

						        // MoveOneDocument receives no options; they take effect only
						        // through UseArchiveOptions on arch.
						        MoveOneDocument(norneniaUser, arch, security, sourceDocumentItemURIObj, targetFolderItemURIObj, conn, transaction, newWebDoc);

						        ftTriggerSet.SetParamValue(HierarchyModule.SqlFieldNames.USER_ID, norneniaUser.Id.Value);
						        ftTriggerSet.SetParamValue(HierarchyModule.SqlFieldNames.FT_TRIGGER_DISABLE, false);
						        retSetParam = ftTriggerSet.ExecuteNonQuery();

						        // The security cache entry for the source URI is cleared only
						        // after a successful commit.
						        transaction.Commit();

						        // clear AccessControlModule cache manager
						        SecurityManager.CacheClearSecurity(sourceDocumentItemURIObj);
					        }
				        }
			        }
		        }
		        // The parsed target object is reused: its EID is set to the moved document's EID
		        // to build the returned URL.
		        targetFolderItemURIObj.Eid = sourceDocumentItemURIObj.Eid;
		        return targetFolderItemURIObj.ShortUrl;
	        }
        }

        /// <summary>
        /// Copies each listed document into the target folder in one transaction and returns true.
        /// Any failure throws and leaves the transaction uncommitted, so none of the copies is
        /// committed.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool DocumentCopyMultiple(List<string> sourceDocumentItemURIs, string targetFolderItemURI, ArchiveOptions options = null)
        {
            NorneniaUser norneniaUser = CurrentNorneniaUser;

            // The target URI must not name a document.
            ItemURI targetFolderItemURIObj = new ItemUriUtil(targetFolderItemURI).VerifyNoDocument("targetFolderItemURI")
                                                                                  .OriginalItemURI("targetFolderItemURI");
            HierarchyLevel targetLevelInfo = HierarchyModule.HierarchyModule.Instance.GetHierarchyLevel(targetFolderItemURIObj.HierarchyID,
                                                                                                        targetFolderItemURIObj.LevelID);
            if (!targetLevelInfo.HasDocumentLevel) {
                throw new ArgumentException("Invalid targetFolderItemURI, no document level found");
            }
            using (NorneniaDBConnection conn = wpcommon.ConfigurationFileManager.NorneniaDbConnection) {
                using (IDbTransaction transaction = conn.BeginTransaction()) {
                    using (NorneniaDBCommand ftTriggerSet = HierarchyModule.DataAccess.CmdGetSetFtTriggerState(transaction, conn)) {
                        using (SecurityManager security = new SecurityManager(conn, transaction)) {

                            INorneniaArchive arch = NorneniaArchiveHelper.ConnectForUser(norneniaUser, FindClientHost());
                            arch.SetDbConnection(targetLevelInfo.DocumentLevel.Repository.archiveID, conn, transaction);

                            UseArchiveOptions(arch, options);

                            ftTriggerSet.SetParamValue(HierarchyModule.SqlFieldNames.USER_ID, norneniaUser.Id.Value);
                            ftTriggerSet.SetParamValue(HierarchyModule.SqlFieldNames.FT_TRIGGER_DISABLE, true);
                            int retSetParam = ftTriggerSet.ExecuteNonQuery();
                            // A null list copies nothing, yet the trigger is still toggled and the
                            // empty transaction committed.
                            if (sourceDocumentItemURIs != null) {

                                // Each source URI is parsed lazily as the loop reaches it, so an
                                // unparsable URI throws midway through the list. Neither newWebDoc
                                // nor options is passed, so each copy keeps its source's
                                // properties and gets no DocumentArchiveOptions.
                                foreach (var sourceDocItemUri in sourceDocumentItemURIs.Select(itemUri => new ItemUriUtil(itemUri).OriginalItemURI("sourceDocumentItemURI"))) {
                                    CopyOneDocument(norneniaUser, arch, security, sourceDocItemUri, targetFolderItemURIObj,
                                        targetLevelInfo.DocumentLevel.Repository.archiveID, (short) targetLevelInfo.DocumentLevel.Repository.archiveUnitID, conn, transaction);
                                }
                            }

                            ftTriggerSet.SetParamValue(HierarchyModule.SqlFieldNames.USER_ID, norneniaUser.Id.Value);
                            ftTriggerSet.SetParamValue(HierarchyModule.SqlFieldNames.FT_TRIGGER_DISABLE, false);
                            retSetParam = ftTriggerSet.ExecuteNonQuery();

                            transaction.Commit();
                        }
                    }
                }
            }
            // Reached only without an exception, so the result is always true.
            return true;
        }
    }
}
