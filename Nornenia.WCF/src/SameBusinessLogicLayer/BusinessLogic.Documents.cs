/*
 * Document operations of the business layer run either through the service object `_wcf` or
 * straight against the archive from `NorneniaWCF.GetNorneniaArchiveForServer`. Both
 * restore-by-documents overloads and the folder restores funnel every document into
 * `RestoreToTime`, which picks a target version and asks `_wcf.DocumentRestoreVersion` for it.
 * `SetErrors` then folds the failed items into the response's `_errors`. Content reads and writes
 * address the archive by the EID carried in the item URI, and content changes go through
 * `ChangeDoc` with `ContentChange.Modify`. The conversion calls reuse
 * `CheckBackConvertedDocument_v30` and answer with a one-item `DocumentDeleteResult`.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Nornenia.API;
using Nornenia.API.Result;
using Nornenia.Archive;
using Nornenia.Archive.API;
using Nornenia.WCF;
using static Nornenia.DB.DBAccess;

namespace SameBusinessLogicLayer
{
    /// <summary>
    /// The document calls of the business layer: restores to a point in time, moves, listings, versions and
    /// content reads and writes, through the service's document operations and the archive.
    /// </summary>
    public partial class BusinessLogic
    {
        #region Restore

        /// <summary>The URI of one version of the document (the version goes into the URI's version parameter).</summary>
        private static string WithVersion(string itemUri, int version)
        {
            // Setting `EidVersion` replaces whatever version the given URI already carried, so any
            // URI of the document can be passed in.
            var uri = new ItemURI(itemUri);
            uri.EidVersion = version;
            return uri.ToString();
        }

        /// <summary>
        /// Restores the document to the version that was current at <paramref name="serverTime"/>: the newest
        /// version modified at or before it. Nothing happens when that is the current version.
        /// </summary>
        private RestoreResultItem RestoreToTime(string itemUri, DateTime serverTime)
        {
            var item = new RestoreResultItem { ItemUri = itemUri };
            try
            {
                // A null version list becomes empty, so `target` is null below and the item
                // reports "No version existed" instead of failing on null.
                IList<IDocument> versions = _wcf.DocumentVersions(itemUri, true) ?? new List<IDocument>();
                // "Current" means the highest version number, not the latest modification time.
                IDocument current = versions.OrderByDescending(v => v.Version).FirstOrDefault();
                // The target is the highest-numbered version modified at or before `serverTime`.
                // Example: versions 1, 2 and 3 modified at t=10, 20 and 30 with `serverTime` 25
                // give target 2, which is not current, so version 2 is restored.
                IDocument target = versions.Where(v => v.LastModifiedDate <= serverTime).OrderByDescending(v => v.Version).FirstOrDefault();
                if (target == null)
                {
                    // `Restored` stays false here, so `SetErrors` counts this document as failed.
                    item.Message = "No version existed at " + serverTime.ToString("s") + ".";
                    return item;
                }
                item.RestoredVersion = target.Version;
                // When the target is already current, the item counts as restored without calling
                // the archive, so it adds no error and no new version.
                if (current != null && current.Version == target.Version)
                {
                    item.Restored = true;
                    item.Message = "Version " + target.Version + " is current already.";
                    return item;
                }
                item.Restored = _wcf.DocumentRestoreVersion(WithVersion(itemUri, target.Version));
                if (!item.Restored)
                    item.Message = "The archive did not restore version " + target.Version + ".";
            }
            catch (Exception ex)
            {
                // Any exception turns into a failed item carrying the innermost message, so the
                // callers' loops go on with the remaining documents.
                item.Restored = false;
                item.Message = ex.GetBaseException().Message;
            }
            return item;
        }

        /// <summary>
        /// Restores each document to its version at <paramref name="time"/> (tenant time; the tenant's offset in
        /// minutes turns it into server time).
        /// </summary>
        public DocumentRestoreResponse RestoreDocuments(string[] uris, DateTime time, string comment, string userName, int tenantTimeOffset)
        {
            var response = new DocumentRestoreResponse();
            // The offset is subtracted: with an offset of 60 minutes, 12:00 tenant time becomes
            // 11:00 server time; a negative offset moves the time forward.
            DateTime serverTime = time.AddMinutes(-tenantTimeOffset);
            // A null array yields an empty response whose `_errors` keeps its default instance.
            foreach (string uri in uris ?? new string[0])
                response.Items.Add(RestoreToTime(uri, serverTime));
            SetErrors(response.Items, e => response._errors = e);
            return response;
        }

        /// <summary>Restores each requested document to its own time.</summary>
        public DocumentRestoreMultipleResponse RestoreDocuments(string[] uris, RestoreRequestItem[] restoreRequestItems, string userName)
        {
            var response = new DocumentRestoreMultipleResponse();
            // The requests are copied into a list so that URIs without a request of their own can
            // be appended after the explicit requests.
            var requests = (restoreRequestItems ?? new RestoreRequestItem[0]).ToList();
            foreach (string uri in uris ?? new string[0])
            {
                // A URI with no matching request, compared case-insensitively, is restored to
                // `DateTime.Now`, which normally picks the current version and reports "current
                // already". Duplicate request items are each processed.
                if (!requests.Any(r => string.Equals(r.ItemUri, uri, StringComparison.OrdinalIgnoreCase)))
                    requests.Add(new RestoreRequestItem { ItemUri = uri, RestoreTime = DateTime.Now });
            }
            foreach (RestoreRequestItem request in requests)
                response.Items.Add(RestoreToTime(request.ItemUri, request.RestoreTime));
            SetErrors(response.Items, e => response._errors = e);
            return response;
        }

        private static void SetErrors(List<RestoreResultItem> items, Action<NorneniaErrorsAndLogs> set)
        {
            // `_errors` is replaced only when some item failed. Example: 3 items with 1 failure
            // give "1 of 3 items were not restored: uri: message".
            List<RestoreResultItem> failed = items.Where(i => !i.Restored).ToList();
            if (failed.Count > 0)
                set(new NorneniaErrorsAndLogs(failed.Count + " of " + items.Count + " items were not restored: " + string.Join("; ", failed.Select(f => f.ItemUri + ": " + f.Message))));
        }

        /// <summary>The documents of the folder (first page of its listing) that the folder restore works on.</summary>
        private List<string> FolderDocuments(string folderUri)
        {
            // Only page 0 of the listing is read, so documents beyond the first page are not
            // restored. Entries without a `TextUri` are skipped.
            FolderResult folder = _wcf.GetFolderItems(folderUri, 0, null, null);
            return (folder == null || folder.FolderItems == null)
                ? new List<string>()
                : folder.FolderItems.Where(r => r != null && !string.IsNullOrEmpty(r.TextUri)).Select(r => r.TextUri).ToList();
        }

        /// <summary>
        /// Restores the documents of the folder to <paramref name="time"/>; with a date range only the documents
        /// whose restored version was modified in the range.
        /// </summary>
        public FolderRestoreResponse RestoreFolder(string uri, DateTime time, string comment, string userName, DateRange dateRange)
        {
            var response = new FolderRestoreResponse { FolderUri = uri };
            foreach (string doc in FolderDocuments(uri))
            {
                // The range filter repeats `RestoreToTime`'s choice of target and skips a document
                // when there is no target or its modification time lies outside the range. Skipped
                // documents get no item in `Items`.
                if (dateRange != null)
                {
                    IList<IDocument> versions = _wcf.DocumentVersions(doc, true) ?? new List<IDocument>();
                    IDocument target = versions.Where(v => v.LastModifiedDate <= time).OrderByDescending(v => v.Version).FirstOrDefault();
                    if (target == null || !dateRange.Contains(target.LastModifiedDate))
                        continue;
                }
                // `time` is used here as server time, with no tenant offset applied.
                // `RestoredDocuments` also counts documents that were already at the target
                // version.
                RestoreResultItem item = RestoreToTime(doc, time);
                response.Items.Add(item);
                if (item.Restored)
                    response.RestoredDocuments++;
            }
            SetErrors(response.Items, e => response._errors = e);
            return response;
        }

        /// <summary>
        /// Each folder is restored on its own with an empty user name. A folder counts as not fully
        /// restored when its `_errors` is not empty by `IsNullOrEmpty`, which `RestoreFolder`
        /// causes only through a failed item.
        /// </summary>
        public FolderRestoreMultipleResponse RestoreFolders_v39(DateTime restoreTime, string comment, DateRange dateRange, string[] folderUris)
        {
            var response = new FolderRestoreMultipleResponse();
            foreach (string folder in folderUris ?? new string[0])
                response.Folders.Add(RestoreFolder(folder, restoreTime, comment, "", dateRange));
            int failed = response.Folders.Count(f => !f._errors.IsNullOrEmpty());
            if (failed > 0)
                response._errors = new NorneniaErrorsAndLogs(failed + " of " + response.Folders.Count + " folders were not fully restored.");
            return response;
        }

        #endregion

        #region Move, listings, versions

        /// <summary>Moves the document into the target folder; 1 when it was moved.</summary>
        public int MoveDocument(string source, string target)
        {
            // `DocumentMove` answers with a string: null or empty means 0, anything else 1.
            string moved = _wcf.DocumentMove(source, target, null, null);
            return string.IsNullOrEmpty(moved) ? 0 : 1;
        }

        /// <summary>The entries of the folder (hierarchy listing, first page).</summary>
        public IFileListingElement[] GetDocumentList(int userId, int tenantId, string folderURI, string repositoryName)
        {
            // URIs that `ParseObjectUri` accepts are listed through `ListFolders` with their
            // repository and process ids; any other URI gets the first page of its folder listing.
            ItemURI objectUri = ItemURI.ParseObjectUri(folderURI);
            if (objectUri != null)
                return ListFolders(folderURI, objectUri.RepositoryId, objectUri.ProcessId, null);
            FolderResult folder = _wcf.GetFolderItems(folderURI, 0, null, null);
            if (folder == null || folder.FolderItems == null)
                return new IFileListingElement[0];
            // Null entries are dropped. An entry counts as a folder when it has no `TextUri` or
            // its URI has no EID. `Size` and `Modified` keep their defaults (0 and
            // `DateTime.MinValue`).
            return folder.FolderItems.Where(r => r != null).Select(r => (IFileListingElement)new FileListingElement
            {
                Name = r.PrimaryKeyValue,
                ItemUri = r.TextUri,
                IsFolder = string.IsNullOrEmpty(r.TextUri) || !new ItemURI(r.TextUri).HasEid,
            }).ToArray();
        }

        /// <summary>
        /// This overload ignores `db` and forwards to the one above.
        /// </summary>
        public IFileListingElement[] GetDocumentList(DBContext db, int userId, int tenantId, string folderURI, string repositoryName)
        {
            return GetDocumentList(userId, tenantId, folderURI, repositoryName);
        }

        /// <summary>The version URIs of the document the query names (its URI; a version in it is ignored).</summary>
        public FindVersionResponse FindVersions(string uriVersionQuery)
        {
            var response = new FindVersionResponse { Query = uriVersionQuery };
            try
            {
                var uri = new ItemURI(uriVersionQuery);
                // Version 0 gives the base URI, so a query naming version 3 and a query naming no
                // version list the same versions.
                uri.EidVersion = 0;
                string baseUri = uri.ToString();
                // The versions are listed in ascending version order, each as the base URI with
                // that version set.
                foreach (IDocument v in (_wcf.DocumentVersions(baseUri, true) ?? new List<IDocument>()).OrderBy(d => d.Version))
                    response.VersionUris.Add(WithVersion(baseUri, v.Version));
            }
            catch (Exception ex)
            {
                // A parse or lookup failure goes into `_errors`; URIs already added before the
                // failure stay in `VersionUris`.
                response._errors = new NorneniaErrorsAndLogs(ex);
            }
            return response;
        }

        #endregion

        #region Content

        private static INorneniaArchive Archive()
        {
            // The archive is fetched anew on each call; some methods below call this more than
            // once.
            return NorneniaWCF.GetNorneniaArchiveForServer();
        }

        private static EID EidOf(ItemURI uri)
        {
            // A null URI or one without an EID throws before any archive call, which makes every
            // content method below fail early on such URIs.
            if (uri == null || !uri.HasEid)
                throw new ArgumentException("The URI names no archived document (no EID): " + uri);
            return uri.Eid;
        }

        /// <summary>True when the archive has the document the URI names (and it is not deleted).</summary>
        public bool Document_Exists(DBContext db, ItemURI uri)
        {
            // `Document_Exists` never throws: a missing EID, a failed lookup, no description and a
            // deleted document all answer false.
            if (uri == null || !uri.HasEid)
                return false;
            try
            {
                IDocumentDescription desc = Archive().RetrieveDesc(uri.Eid);
                return desc != null && !desc.IsDeleted;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>The first content of the document (id and file name).</summary>
        public NorneniaContent GetContent(DBContext db, ItemURI uri)
        {
            // The EID's text form is passed with the URI. Only the first content is returned, or
            // null when the document or its contents are null.
            NorneniaDocument doc = _wcf.DocumentRetrieve(uri.ToString(), EidOf(uri).TextEid, true);
            return doc == null || doc.Contents == null ? null : doc.Contents.FirstOrDefault();
        }

        /// <summary>
        /// The bytes of the document's first content; the handle gets the cached copy's path and
        /// <paramref name="iSource"/> the URI the content was read from.
        /// </summary>
        public byte[] Get_Document(DBContext db, ref NorneniaFileHandleServer fileHandle, string itemUri, ref string iSource)
        {
            var uri = new ItemURI(itemUri);
            INorneniaArchive archive = Archive();
            // A positive version in the URI reads that version; 0 or less reads the document by
            // its EID alone.
            IDocument doc = uri.EidVersion > 0 ? archive.Retrieve(EidOf(uri), uri.EidVersion) : archive.Retrieve(EidOf(uri));
            IContent content = doc == null ? null : doc.Contents.FirstOrDefault();
            // A missing document, no first content, or a content without a file all end in
            // `FileNotFoundException`.
            if (content == null || content.File == null)
                throw new FileNotFoundException("The document " + itemUri + " has no content.");
            byte[] bytes;
            // The whole content is buffered in memory, and both streams are closed before the
            // cache copy is written.
            using (FileOut file = archive.GetFile(content.File.Id))
            using (var ms = new MemoryStream())
            {
                file.File.CopyTo(ms);
                bytes = ms.ToArray();
            }
            // The cache copy gets a random GUID name under the temp folder's "nornenia-wcf"
            // subfolder and keeps the content's extension, e.g. "scan.pdf" gives "<guid>.pdf".
            // Nothing here deletes it.
            string cacheFile = Path.Combine(Path.GetTempPath(), "nornenia-wcf", Guid.NewGuid().ToString("N") + Path.GetExtension(content.File.Name ?? ""));
            Directory.CreateDirectory(Path.GetDirectoryName(cacheFile));
            File.WriteAllBytes(cacheFile, bytes);
            // The ref parameters are assigned only on success; an exception earlier leaves the
            // caller's values untouched.
            fileHandle = NorneniaFileHandleServer.Create(cacheFile);
            iSource = itemUri;
            return bytes;
        }

        private static void ReplaceContent(ItemURI uri, NorneniaContent cont)
        {
            // Only inline file data is accepted as new content.
            if (cont == null || cont.File == null || cont.File.ExternalId == null || cont.File.ExternalId.InlineData == null)
                throw new ArgumentException("The new content carries no file data.", nameof(cont));
            INorneniaArchive archive = Archive();
            EID eid = EidOf(uri);
            string conId = cont.Conid;
            // Without a content id, the first content of the current document is the one replaced.
            if (string.IsNullOrEmpty(conId))
            {
                IDocument doc = archive.Retrieve(eid);
                IContent first = doc == null ? null : doc.Contents.FirstOrDefault();
                if (first == null)
                    throw new InvalidOperationException("The document " + uri + " has no content to replace.");
                conId = first.ConId;
            }
            var simple = new ContentSimple { ContentFile = new NorneniaFileInfoSimple(cont.File.ExternalId.InlineData, cont.File.FileName) };
            archive.ChangeDoc(eid, null, new[] { ContentChange.Modify(conId, simple) });
        }

        /// <summary>Replaces the document's content (the archive keeps the old one as a version).</summary>
        public void ReplaceDocument_v2(DBContext db, ItemURI iUri, NorneniaContent cont, NorneniaContentOfUser contUserInfo, string bindKnowledge,
            CommonServer.LockServer.LockObject lockObj, bool saveHistory)
        {
            // The lock is checked before anything is written, so a mismatch leaves the document
            // unchanged.
            CheckLock(iUri, contUserInfo, lockObj);
            ReplaceContent(iUri, cont);
        }

        /// <summary>Checks the new content in (as a new version) and releases the document's check-out.</summary>
        public void CheckinDocument_v2(DBContext db, ItemURI iUri, NorneniaContent cont, NorneniaContentOfUser contUserInfo,
            CommonServer.LockServer.LockObject lockObj, bool saveHistory)
        {
            CheckLock(iUri, contUserInfo, lockObj);
            ReplaceContent(iUri, cont);
            // The check-in happens after the content change, and only when the description shows
            // the document checked out by someone or by the caller.
            IDocumentDescription desc = Archive().RetrieveDesc(EidOf(iUri));
            if (desc != null && (desc.CheckOutStatus == CheckOutStatus.CheckedOutBy || desc.CheckOutStatus == CheckOutStatus.CheckedOutToMe))
                Archive().CheckIn(EidOf(iUri));
        }

        /// <summary>A lock given with the call must be the caller's own.</summary>
        private static void CheckLock(ItemURI uri, NorneniaContentOfUser user, CommonServer.LockServer.LockObject lockObj)
        {
            // A call is rejected only when both user ids are non-zero and differ; a missing lock,
            // a missing user or a zero id passes.
            if (lockObj != null && user != null && lockObj.UserId != 0 && user.UserId != 0 && lockObj.UserId != user.UserId)
                throw new InvalidOperationException("The document " + uri + " is locked by user " + lockObj.UserId + ".");
        }

        /// <summary>Conversion write-back: the converted files become the document's contents (first files first).</summary>
        public void CheckBackConvertedDocument_v30(DBContext db, ItemURI itemUri, FileInfo[] files, string examineText)
        {
            if (files == null || files.Length == 0)
                throw new ArgumentException("No converted files given.", nameof(files));
            INorneniaArchive archive = Archive();
            EID eid = EidOf(itemUri);
            IDocument doc = archive.Retrieve(eid);
            List<IContent> contents = doc.Contents.ToList();
            var streams = new List<Stream>();
            try
            {
                var changes = new List<ContentChange>();
                // Files pair with contents by index. Example: 3 files and 2 contents replace
                // contents 0 and 1 and ignore the third file; with fewer files than contents the
                // remaining contents keep their data.
                for (int i = 0; i < files.Length && i < contents.Count; i++)
                {
                    Stream s = files[i].OpenRead();
                    streams.Add(s);
                    changes.Add(ContentChange.Modify(contents[i].ConId, new ContentSimple { ContentFile = new NorneniaFileInfoSimple(s, files[i].Name) }));
                }
                archive.ChangeDoc(eid, null, changes.ToArray());
            }
            finally
            {
                // The streams stay open until `ChangeDoc` returns and are closed even when it
                // throws.
                foreach (Stream s in streams)
                    s.Close();
            }
        }

        /// <summary>Renames the converted document: its first content gets the new file name.</summary>
        public void RenameConvertedDocument_v28(DBContext db, ItemURI itemUri, string newName)
        {
            // A blank name, and below a document without contents, make the call a no-op.
            if (string.IsNullOrWhiteSpace(newName))
                return;
            INorneniaArchive archive = Archive();
            EID eid = EidOf(itemUri);
            IDocument doc = archive.Retrieve(eid);
            IContent first = doc.Contents.FirstOrDefault();
            if (first == null)
                return;
            // The existing file data is sent again under the new name, and the file stays open
            // until the change is made.
            using (FileOut file = archive.GetFile(first.File.Id))
            {
                // A name without an extension takes the old one: "report" with old "scan.pdf"
                // gives "report.pdf", while "report.docx" is kept as is.
                string name = Path.GetExtension(newName).Length > 0 ? newName : newName + Path.GetExtension(first.File.Name ?? "");
                archive.ChangeDoc(eid, null, new[] { ContentChange.Modify(first.ConId, new ContentSimple { ContentFile = new NorneniaFileInfoSimple(file.File, name) }) });
            }
        }

        /// <summary>Restores the version before the conversion from the saved original (the file becomes the content again).</summary>
        public DocumentDeleteResult Initialize_DV_RestoreConverted_v30_v40(DBContext db, ItemURI itemUri, FileInfo source)
        {
            // Only the first content is replaced by the saved source file.
            CheckBackConvertedDocument_v30(db, itemUri, new[] { source }, null);
            return Restored(itemUri.ToString());
        }

        /// <summary>Brings back version <paramref name="versionNumber"/> and writes the converted files over it.</summary>
        public DocumentDeleteResult Initialize_DV_Converted_V30(ItemURI uri, int versionNumber, FileInfo[] files, string conversionProfileName)
        {
            // A version of 0 or less skips the restore, and the restore's result is not checked
            // before the files are written.
            if (versionNumber > 0)
                _wcf.DocumentRestoreVersion(WithVersion(uri.ToString(), versionNumber));
            if (files != null && files.Length > 0)
                CheckBackConvertedDocument_v30(null, uri, files, conversionProfileName);
            return Restored(uri.ToString());
        }

        private static DocumentDeleteResult Restored(string itemUri)
        {
            // The result holds exactly one item with the document's URI and nothing else.
            return new DocumentDeleteResult { Items = new List<DocumentDeleteResult.BaseItem> { new DocumentDeleteResult.BaseItem { ItemUri = itemUri } } };
        }

        #endregion
    }
}
