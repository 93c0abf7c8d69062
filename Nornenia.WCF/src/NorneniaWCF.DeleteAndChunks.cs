/*
 * Exposes service operations for deleting, purging, restoring and cleaning up archived documents,
 * for checking whether files or document operations are permitted, and for moving file content in
 * chunks through a server-side file cache. Most document operations first reduce incoming URIs to
 * their original item URI, resolve the calling user, and authorize each item through the security
 * manager before passing the work to the hierarchy module or an archive connection. A chunked
 * transfer starts with FileUploadStart, which returns a handle wrapping a cache file. Later
 * upload, download, checksum and delete calls convert that handle back and act on the same cache
 * file. Archived content is copied into the cache on first download, together with an info file
 * holding its serialized MD5.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.ServiceModel;
using inPoint.Common;
using Nornenia.API;
using Nornenia.Archive;
using Nornenia.Archive.Common;
using Nornenia.Common;
using Nornenia.Security;
using Nornenia.Unify.Common;
using workplace.AccessControlModule;
using wpcommon;

namespace Nornenia.WCF
{
    using Unify = workplace.AccessControlModule.SecurityManager;

    public partial class NorneniaWCF : INorneniaWCF, INorneniaWCFinternal
    {
        #region Document indexing and archiving service implementation

        /// <summary>
        /// Removes document versions not listed in keepVersions after a delete-right check. It
        /// returns null on success and a FailedPurgedItem carrying the retention date when the
        /// archive reports the document as protected; any other failure is logged and rethrown as a
        /// fault.
        /// </summary>
        public DocumentDeleteResult.FailedPurgedItem DocumentCleanupVersion(string documentItemUri, List<int> keepVersions)
        {
            // Link or variant URIs are mapped to the original item URI, so the rights check and
            // the cleanup both target the underlying document.
            documentItemUri = new ItemUriUtil(documentItemUri).OriginalItemURI();
            using var stopwatch = new NorneniaStopWatch(_sw, nameof(DocumentCleanupVersion),documentItemUri);
            try
            {
                var norneniaUser = CurrentNorneniaUser;
                var itemUri = CreateItemUri(documentItemUri, true, false);
                Unify.AuthorizeDocument(norneniaUser, DocumentAcl.Delete, itemUri);

                // Version 0 is appended to any list passed in, so it is always among the kept
                // versions. This changes the caller's list. A null list is passed through
                // unchanged.
                if (keepVersions != null)
                    keepVersions.Add(0);

                NorneniaArchiveHelper.ConnectForUser(norneniaUser, FindClientHost()).CleanVersion(itemUri.Eid, keepVersions);
            }
            catch (Archive.DocumentIsProtectedException docProtEx)
            {
                // The keep list is printed after version 0 was appended. For example, a caller
                // list of 3,5 is logged as "3,5,0".
                string docError = $"{nameof(DocumentCleanupVersion)}(): {documentItemUri}, keepVersions: {string.Join(",", keepVersions ?? new List<int>())}";
                _log.Error(docError, docProtEx);
                return new DocumentDeleteResult.FailedPurgedItem
                {
                    ProtectedUntil = docProtEx.RetentionDate,
                    ItemUri = documentItemUri
                };
            }
            catch (Exception ex)
            {
                string docError = $"{nameof(DocumentCleanupVersion)}(): {documentItemUri}, keepVersions: {string.Join(",", keepVersions ?? new List<int>())}";
                throw CreateAndLogFault(ex, docError);
            }

            // Reached only when CleanVersion completed without throwing, so null means nothing
            // failed.
            return null;
        }

        /// <summary>
        /// Checks the file name and size against the rules of the given archive and unit, using the
        /// server's own archive connection rather than a per-user one.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool IsFileAllowed(short archive, short unit, string fileName, long fileSize)
        {
            Archive.INorneniaArchive norneniaArchive = GetNorneniaArchiveForServer();
            return norneniaArchive.IsFileAllowed(archive, unit, fileName, fileSize);
        }

        /// <summary>
        /// Resolves the repository by name and applies the same archive and unit file rules as the
        /// ID-based overload.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool IsFileAllowedRepositoryName(string repositoryName, string fileName, long fileSize)
        {
            var rep = HierarchyModule.HierarchyModule.GetServices().GetRepository(repositoryName);
            return IsFileAllowedRepo(rep, fileName, fileSize);
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool IsFileAllowedRepositoryId(int repositoryId, string fileName, long fileSize)
        {
            var rep = HierarchyModule.HierarchyModule.GetServices().GetRepository(repositoryId);
            return IsFileAllowedRepo(rep, fileName, fileSize);
        }

        /// <summary>
        /// Answers whether a user may perform an operation on a document, returning false instead
        /// of throwing. An empty user name means the current caller is checked.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool IsDocumentOperationAllowed(string user, Security.DocumentRights right, string docUriOrLink,
            List<NameValue> properties)
        {
                var norneniaUser = CurrentNorneniaUser;

            if (!String.IsNullOrEmpty(user))
            {
                norneniaUser = GetNorneniaUser(user);
            }
             
            docUriOrLink = new ItemUriUtil(docUriOrLink).OriginalItemURI();
            var itemUri = CreateItemUri(docUriOrLink, true, true);

            // Several specific rights are folded onto the broader ACL they are checked against.
            // For example, Modify and Decrypt are both tested as Get, and RetentionExtend is
            // tested as RetentionSet. Any right not listed here is checked as given.
            switch (right)
            {
                case Security.DocumentRights.Read:
                case Security.DocumentRights.Create:
                case Security.DocumentRights.Undelete:
                case Security.DocumentRights.Modify:
                case Security.DocumentRights.Changestatus:
                case Security.DocumentRights.Encrypt:
                case Security.DocumentRights.Decrypt:
                case Security.DocumentRights.RetGetDocument:
                    right = Security.DocumentRights.Get;
                    break;
                case Security.DocumentRights.RetSetProperties:
                    right = Security.DocumentRights.RetSetDocument;
                    break;
                case Security.DocumentRights.RetentionExtend:
                    right = Security.DocumentRights.RetentionSet;
                    break;
            }

            return Unify.TryAuthorizeDocument(norneniaUser, DocumentAcl.GetDocumentAcl(right), itemUri, properties);
        }

        /// <summary>
        /// Converts the repository's archive name into an archive ID and narrows its unit ID to
        /// short, then applies the archive's file rules.
        /// </summary>
        private bool IsFileAllowedRepo(HierarchyCommon.Repository rep, string fileName, long fileSize)
        {
            var norneniaArchive = GetNorneniaArchiveForServer();

            var archiveId = norneniaArchive.GetArchiveID(rep.archive);
            var archiveUnit = (short)rep.archiveUnitID;

            var isFileAllowed = norneniaArchive.IsFileAllowed(archiveId, archiveUnit, fileName, fileSize);

            return isFileAllowed;
        }


        public ItemURI GetFirstUriForEID(EID eid)
        {
            return HierarchyModule.HierarchyModule.GetServices().GetFirstUriForEID(eid);
        }

        /// <summary>
        /// Returns the current user's rights on the original document behind the given URI. The
        /// document link produced by the lookup is not returned.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public DocumentRightList DocumentRights(string itemUri)
        {
            var norneniaUser = CurrentNorneniaUser;

            ItemUriUtil itemUris = new ItemUriUtil(itemUri);
            ItemURI originalUri = itemUris.OriginalItemURI();

            using (Unify unify = new Unify())
            {
                DocumentLink documentLink;
                return unify.RetrieveDocumentRights(norneniaUser, originalUri, out documentLink);
            }
        }

        /// <summary>
        /// Logically deletes documents after every URI has passed the delete-right check. The URIs
        /// are normalized to originals before that check.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void DocumentDeleteLogical(List<string> docTextUris)
        {
            using var sw = new NorneniaStopWatch(_sw, nameof(DocumentDeleteLogical));
            var norneniaUser = CurrentNorneniaUser;
            docTextUris = docTextUris?.Select(x => (string)new ItemUriUtil(x).OriginalItemURI()).ToList();
            var itemUris = CheckRightsForDocuments(docTextUris, DocumentAcl.Delete);
            var deletedUris = HierarchyModule.HierarchyModule.GetServices().LogicalDeleteDocuments(norneniaUser, itemUris, Environment.MachineName);
        }

        /// <summary>
        /// With purge false, the documents are deleted through the hierarchy module and the
        /// returned result has an empty Items list. With purge true, each document is purged on its
        /// own and gets a PurgedItem or a FailedPurgedItem entry.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public DocumentDeleteResult DocumentDelete(List<string> docTextUris, bool purge)
        {
            var norneniaUser = CurrentNorneniaUser;
            var result = new DocumentDeleteResult {Items = new List<DocumentDeleteResult.BaseItem>()};
            docTextUris = docTextUris?.Select(x => (string)new ItemUriUtil(x).OriginalItemURI()).ToList();
            var itemUris = CheckRightsForDocuments(docTextUris, DocumentAcl.Delete);

            // The archive connection is opened even on the non-purge path, but it is used only to
            // read document names while purging.
            var norneniaArchive = NorneniaArchiveHelper.ConnectForUser(norneniaUser);

            if (!purge)
            {
                HierarchyModule.HierarchyModule.Instance.DeleteDocuments(norneniaUser, itemUris, Environment.MachineName);
                return result;
            }
            foreach (var itemUri in itemUris)
            {
                // The name is read before the purge call and may be null if the lookup failed. It
                // is reported as WebDavName in both success and failure entries.
                var docName = GetDocNameFromNornenia(norneniaArchive, itemUri);
                try
                {
                    HierarchyModule.HierarchyModule.Instance.PurgeDocument(norneniaUser, itemUri,
                        Environment.MachineName);
                    result.Items.Add(new DocumentDeleteResult.PurgedItem
                    {
                        ItemUri = itemUri,
                        WebDavName = docName
                    });
                }
                catch (Archive.DocumentIsProtectedException e)
                {
                    // Only a retention block is turned into a result entry. Any other exception
                    // leaves the loop and propagates, so no result is returned for items already
                    // handled.
                    var documentIsProtectedUntil = e.RetentionDate;
                    result.Items.Add(new DocumentDeleteResult.FailedPurgedItem
                    {
                        ItemUri = itemUri,
                        ProtectedUntil = documentIsProtectedUntil,
                        WebDavName = docName
                    });
                }
            }
            return result;
        }

        /// <summary>
        /// Builds item URIs for all texts and runs them through AuthorizeDocument one by one inside
        /// a single security manager scope. The list is returned only after the loop has passed
        /// every URI. A null list reaching here throws at ConvertAll.
        /// </summary>
        private List<ItemURI> CheckRightsForDocuments(List<string> docTextUris, DocumentAcl acl)
        {
            var norneniaUser = CurrentNorneniaUser;

            var itemUris = docTextUris.ConvertAll(i => CreateItemUri(i, false, true));

            using (var unify = new Unify())
            {
                foreach (var itemUri in itemUris)
                {
                    unify.AuthorizeDocument(norneniaUser, itemUri, acl);
                }
            }

            return itemUris;
        }

        /// <summary>
        /// Looks up the document name from its archive description, giving null when there is no
        /// description or the lookup throws. Failures are logged rather than rethrown, so a missing
        /// name never stops a purge.
        /// </summary>
        private string GetDocNameFromNornenia(INorneniaArchive norneniaArchive, ItemURI itemUri)
        {
            try
            {
                var desc = norneniaArchive.RetrieveDesc(itemUri.Eid);
                // When the description exists but has no name value, the empty-string default is
                // returned instead of null.
                return desc != null ? desc.GetValue<string>(DocumentDescriptionProperties.DocumentName, "") : null;
            }
            catch (Exception ex)
            {
                _log.Error($"Cannot retrieve document name for document {itemUri} from Archive", ex);
                return null;
            }
        }

        /// <summary>
        /// Marks a document or folder for definite deletion. A URI with an EID is authorized as a
        /// document, and one without is authorized as a folder, each needing the delete right.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string MarkItemForDeleteDefinite(string itemUri)
        {
            var norneniaUser = CurrentNorneniaUser;

            ItemUriUtil itemUris = new ItemUriUtil(itemUri);
            ItemURI originalUri = itemUris.OriginalItemURI();

            if (originalUri.HasEid)
            {
                Unify.AuthorizeDocument(norneniaUser, DocumentAcl.Delete, originalUri);
            }
            else
            {
                Unify.AuthorizeFolder(norneniaUser, FolderAcl.Delete, originalUri);
            }

            return HierarchyModule.HierarchyModule.GetServices().MarkItemForDeleteDefinite(norneniaUser, Environment.MachineName, originalUri);
        }

        /// <summary>
        /// Authorizes every URI for delete before any of them is removed from the desk, so a
        /// failing check stops the call before the hierarchy module is reached.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void DeleteDocumentsFromDesk(List<string> docTextUris)
        {
            var norneniaUser = CurrentNorneniaUser;

            var itemUris = docTextUris.ConvertAll(i => CreateItemUri(i));
            foreach (var itemUri in itemUris)
            {
                Unify.AuthorizeDocument(norneniaUser, DocumentAcl.Delete, itemUri);
            }

            HierarchyModule.HierarchyModule.Instance.DeleteDocumentsFromDesk(norneniaUser, itemUris, Environment.MachineName);
        }

        /// <summary>
        /// Restoring a logically deleted document requires the delete right, the same right used to
        /// delete it. Unlike the delete path, the URIs are not mapped to their originals first.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void DocumentRestoreLogical(List<string> docTextUris)
        {
            var norneniaUser = CurrentNorneniaUser;

            var itemUris = docTextUris?.Select(i => CreateItemUri(i)).ToList();
            foreach (var itemUri in itemUris)
            {
                Unify.AuthorizeDocument(norneniaUser, DocumentAcl.Delete, itemUri);
            }
            var restoredUris = HierarchyModule.HierarchyModule.GetServices()
                .LogicalRestoreDocument(norneniaUser, itemUris, Environment.MachineName);
        }
        #endregion

        #region Handle chunk methonds

        /// <summary>
        /// Starts an upload by storing the first block in a new cache file and wrapping that file
        /// in a handle the client passes back on every later chunk call.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public NorneniaFileHandle FileUploadStart(byte[] data)
        {
            return NorneniaFileHandleServer.Create(_fileCache.UploadStart(data));
        }

        /// <summary>
        /// Writes a block at an explicit byte offset in the cache file, while FileUploadPart below
        /// appends instead.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void FileUploadPartOffset(NorneniaFileHandle id, long offset, byte[] data)
        {
            var norneniaFileHandle = NorneniaFileHandleServer.Convert(id);
            _fileCache.UploadChunkOffSet(norneniaFileHandle.CacheFile, data, offset);
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void FileUploadPart(NorneniaFileHandle id, byte[] data)
        {
            var norneniaFileHandle = NorneniaFileHandleServer.Convert(id);
            _fileCache.UploadChunk(norneniaFileHandle.CacheFile, data);
        }

        /// <summary>
        /// Ensures archived content is in the cache before reading length bytes starting at offset.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public byte[] FileDownloadPart(NorneniaFileHandle id, long offset, int length)
        {
            var norneniaFileHandle = NorneniaFileHandleServer.Convert(id);
            CheckCache(norneniaFileHandle);
            return _fileCache.DownloadChunk(norneniaFileHandle.CacheFile, offset, length);
        }

        /// <summary>
        /// Removes the cache file behind the handle. The result of the clean-up is not reported to
        /// the caller.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void FileDeletePart(NorneniaFileHandle id)
        {
            var norneniaFileHandle = NorneniaFileHandleServer.Convert(id);
            var deleted = _fileCache.Clean(norneniaFileHandle.CacheFile);
        }

        /// <summary>
        /// Loads archived content into the cache if needed, then reads the stored checksum through
        /// the server-handle overload.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string FileDownloadGetCheckSum(NorneniaFileHandle id)
        {
            var norneniaFileHandle = NorneniaFileHandleServer.Convert(id);
            CheckCache(norneniaFileHandle);
            return FileDownloadGetCheckSum(norneniaFileHandle);
        }

        /// <summary>
        /// Reads the info file written by CheckCache and returns the MD5 as a string. It returns
        /// null when no info file exists or its content is not an Md5Value.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string FileDownloadGetCheckSum(NorneniaFileHandleServer id)
        {
            using var s = _fileCache.GetInfoFile(id.CacheFile);
            if (s == null)
            {
                return null;
            }

            var bf = new BinaryFormatter();
            var md5ValueObj = bf.Deserialize(s) as Md5Value;
            return md5ValueObj != null ? md5ValueObj.AsString : null;
        }

        /// <summary>
        /// Returns one block of the file together with the checksum of the whole file, so the
        /// client can verify after the last block.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public byte[] FileDownloadPartAndCheckSum(NorneniaFileHandle id, long offset, int length, out string checkSum)
        {
            _log.Debug(()=> $"{nameof(FileDownloadPartAndCheckSum)} {length} - start");
            try
            {
                var norneniaFileHandle = NorneniaFileHandleServer.Convert(id);
                CheckCache(norneniaFileHandle);
                // The client handle is passed here, so this goes through the public overload,
                // which converts it and checks the cache again. That second check finds the file
                // already present.
                checkSum = FileDownloadGetCheckSum(id);

                var bytes = _fileCache.DownloadChunk(norneniaFileHandle.CacheFile, offset, length);
                _log.Debug(()=> $"{nameof(FileDownloadPartAndCheckSum)} {length} - end");
                return bytes;
            }
            catch (Exception e)
            {
                _log.Error("FileDownloadPartAndCheckSum", e);
                throw;
            }
        }

        /// <summary>
        /// Check if cache file exist. If not retrieve it from archive and create info file
        /// </summary>
        private void CheckCache(NorneniaFileHandleServer id)
        {
            // Handles without an archive file refer to uploaded content that lives only in the
            // cache, so there is nothing to fetch.
            if (id.ArchFile == null) return;
            if (!_fileCache.Exists(id.CacheFile))
            {
                var norneniaArchive = GetNorneniaArchiveForServer();
                using (var f = norneniaArchive.GetFile(id.ArchFile.Value))
                {
                    _fileCache.AddFile(f.File, id.CacheFile);
                    // The MD5 from the archive is serialized into a companion info file that
                    // FileDownloadGetCheckSum later deserializes. The stream is closed before the
                    // archive file is disposed.
                    var s = _fileCache.AddInfoFile(id.CacheFile);
                    var bf = new BinaryFormatter();
                    bf.Serialize(s, f.Md5);
                    s.Close();
                }
            }
        }

        /// <summary>
        /// Turns raw mode on only when the options ask for it. A null or false setting leaves the
        /// archive's current mode untouched, so this never switches raw mode off.
        /// </summary>
        private void SetArchiveRawMode(INorneniaArchive archive, RetrieveOptions options)
        {
            if (options != null && options.RawMode)
                archive.RawMode = options.RawMode;
        }

        private void SetArchiveRawMode(INorneniaArchive archive, ArchiveOptions options)
        {
            if (options != null && options.RawMode)
                archive.RawMode = options.RawMode;
        }

        #endregion

        #region Document archive methods

        /// <summary>
        /// Delegates with the same arguments to DocumentRetrieveEx, where the retrieval work
        /// happens.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public NorneniaDocument DocumentRetrieve(string itemTextUri, string textEid, bool includeContentInfo,
            RetrieveOptions options = null)
        {
            return DocumentRetrieveEx(itemTextUri, textEid, includeContentInfo, options);
        }

        #endregion
    }
}
