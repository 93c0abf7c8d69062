/*
 * Serves the item-link, item-URI, document-name, localization, lookup-repository and
 * email-notification operations of the WCF service. The link iterators walk links through
 * ItemLink_GetLinksFromSource and ItemLink_GetLinksToTarget. Those two parse the URI with
 * ParseNorneniaItemUri and query ItemLinkDataAccess under the current user's tenant. The lookup
 * write operations open one connection and transaction, authorize the parent folder through
 * SecurityManager, and pass that same connection and transaction to the search box module before
 * committing. Most notification operations forward to the notification Services. The
 * document-attachment variant first downloads archive content into a per-call temp folder, then
 * sends the mail and deletes the folder.
 */
using log4net;
using Nornenia;
using Nornenia.API;
using Nornenia.Archive;
using Nornenia.Common;
using Nornenia.DB; using static Nornenia.DB.DBAccess;
using Nornenia.Security;
using Nornenia.Unify.Common;
using Ixvavik.Notification;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using workplace.AccessControlModule;
using workplace.searchboxmodule;
using workplace.searchenginemodule;
using wpcommon;
using Priority = Ixvavik.Notification.Priority;
using Services = Ixvavik.Notification.Services;

namespace Nornenia.WCF
{
    public partial class NorneniaWCF : INorneniaWCF, INorneniaWCFinternal
    {
        /// <summary>
        /// Lazy iterator: nothing is queried until enumeration starts, so dbConn and dbTran must
        /// stay open until the caller finishes enumerating, and query errors surface during
        /// enumeration rather than at the call. Each link's SourceEid and SourceItemType become the
        /// URI that is yielded.
        /// </summary>
        private IEnumerable<ItemURI> ItemLink_GetSourceItemUris(ItemUriUtil targetItemUri, bool findGrandChildren, NorneniaDBConnection dbConn = null, IDbTransaction dbTran = null, ItemLinkType? linkType = null)
        {
            // OriginalItemUri() yields a string, which ItemLink_GetLinksFromSource parses again
            // through ParseNorneniaItemUri.
            var links = ItemLink_GetLinksFromSource(targetItemUri.OriginalItemUri(), dbConn, dbTran, linkType);
            foreach (var link in links)
            {
                // create item uri for source
                var uri = link.SourceEid.ToItemUri(link.SourceItemType);

                // only yield if it's not in the archive
                if (!(uri is NorneniaArchiveItemUri))
                    yield return uri;

                // recursive call
                if (findGrandChildren)
                {
                    // Depth-first order: each child comes before its own descendants and before
                    // the next sibling. For example, if A links to B and C and B links to D, the
                    // order is B, D, C. Archive URIs are skipped when yielding but are still
                    // descended into, so their descendants can appear.
                    foreach (var result in ItemLink_GetSourceItemUris(new ItemUriUtil(uri.ToString()), true, dbConn, dbTran, linkType))
                        yield return result;
                }
            }
        }

        /// <summary>
        /// Mirror of ItemLink_GetSourceItemUris over ItemLink_GetLinksToTarget, building each
        /// yielded URI from the link's TargetEid and TargetItemType. It has the same lazy
        /// evaluation, open-connection requirement, archive filter and depth-first order.
        /// </summary>
        private IEnumerable<ItemURI> ItemLink_GetTargetItemUris(ItemUriUtil sourceItemUri, bool findGrandChildren, NorneniaDBConnection dbConn = null, IDbTransaction dbTran = null, ItemLinkType? linkType = null)
        {
            // The same string round trip as the source walk: the URI is turned back into text and
            // parsed again by ItemLink_GetLinksToTarget.
            var links = ItemLink_GetLinksToTarget(sourceItemUri.OriginalItemUri(), dbConn, dbTran, linkType);
            foreach (var link in links)
            {
                // create item uri for target
                var uri = link.TargetEid.ToItemUri(link.TargetItemType);
                
                // only yield if it's not in the archive
                if (!(uri is NorneniaArchiveItemUri))
                    yield return uri;

                // recursive call
                if (findGrandChildren)
                {
                    // Every recursion level passes along the same connection, transaction and link
                    // type filter, so the whole walk runs in one transaction.
                    foreach (var result in ItemLink_GetTargetItemUris(new ItemUriUtil(uri.ToString()), true, dbConn, dbTran, linkType))
                        yield return result;
                }
            }
        }

        /// <summary>
        /// Looks up links with FindForSource, keyed by the current user's tenant and by the
        /// ShortItemUrl and TextEid of the URI returned by GetLinkedItemUri. itemType is passed on
        /// unchanged.
        /// </summary>
        public List<ItemLink> ItemLink_GetLinksFromSource(string itemUri, NorneniaDBConnection dbConn = null, IDbTransaction dbTran = null, ItemLinkType? itemType = null)
        {
            try
            {
                // Reading the current user inside the try means a failure to resolve the caller is
                // also wrapped as a fault.
                NorneniaUser user = CurrentNorneniaUser;
                // allowEmptyUri is false, so a null or empty itemUri throws inPointException here,
                // and the catch below wraps it.
                ItemURI itemUriCheck = ParseNorneniaItemUri(false, itemUri).GetLinkedItemUri();
                HierarchyModule.ItemLinks.ItemLinkDataAccess itemLink = new HierarchyModule.ItemLinks.ItemLinkDataAccess();

                var l = itemLink.FindForSource(user.TenantId, itemUriCheck.ShortItemUrl, itemUriCheck.TextEid, dbConn, dbTran, itemType);
                return l;
            }
            catch (Exception e)
            {
                // Every exception, including parse errors, leaves the method as the fault from
                // CreateFault, carrying the item URI in its text.
                throw CreateFault(e, "Retrieve link for " + itemUri);
            }
        }

        /// <summary>
        /// Same steps as ItemLink_GetLinksFromSource, but queried through FindForTarget.
        /// </summary>
        public List<ItemLink> ItemLink_GetLinksToTarget(string itemUri, NorneniaDBConnection dbConn = null, IDbTransaction dbTran = null, ItemLinkType? itemType = null)
        {
            try
            {
                NorneniaUser user = CurrentNorneniaUser;
                ItemURI itemUriCheck = ParseNorneniaItemUri(false, itemUri).GetLinkedItemUri();
                HierarchyModule.ItemLinks.ItemLinkDataAccess itemLink = new HierarchyModule.ItemLinks.ItemLinkDataAccess();

                var l = itemLink.FindForTarget(user.TenantId, itemUriCheck.ShortItemUrl, itemUriCheck.TextEid, dbConn, dbTran, itemType);
                return l;
            }
            catch (Exception e)
            {
                throw CreateFault(e, "Retrieve link for " + itemUri);
            }
        }

        /// <summary>
        /// Static parser that the whole service shares. CallerMemberName fills methodName with the
        /// calling member, so the thrown inPointException names the operation that received the bad
        /// URI.
        /// </summary>
        public static ItemURI ParseNorneniaItemUri(bool allowEmptyUri, string itemUri, string eid = null, [System.Runtime.CompilerServices.CallerMemberName] string methodName = "")
        {
            // With allowEmptyUri true, a null or empty itemUri is not rejected here and goes on to
            // the ItemURI constructor.
            if (!allowEmptyUri && string.IsNullOrEmpty(itemUri))
                throw new inPointException(inPointStatus.Error_Unidentified_cannotBeNull, "itemUri", methodName);

            try
            {
                // A non-empty eid selects the constructor that also takes an EID; an empty or null
                // eid uses the URI alone.
                return string.IsNullOrEmpty(eid) ? new ItemURI(itemUri) : new ItemURI(itemUri, new EID(eid));
            }
            catch (Exception excep)
            {
                // The parse failure is logged with both inputs before it is rethrown as
                // invalidValue, with the original exception kept as the inner exception.
                Logger.Exception(excep, string.Format("While parsing item URI {0} with EID {1}", itemUri.ToStringEx(), eid.ToStringEx()));
                throw new inPointException(inPointStatus.Error_Unidentified_invalidValue, string.Format("While parsing item URI {0} with EID {1}", itemUri.ToStringEx(), eid.ToStringEx()), excep, methodName);
            }
        }
        /// <summary>
        /// Compares the document name against the name template.  If the name is not 
        /// the same as the template, a parameter with the recommended name is added
        /// to the parameter list.
        /// </summary>
        private List<NameValue> CheckDocumentName(
            NorneniaUser user,
            List<NameValue> parameters,
            INorneniaArchive nornenia,
            ItemURI parentFolder,
            string itemUri,
            NorneniaDBConnection norneniaDb,
            IDbTransaction dbTran)
        {
            // The parameter key is matched with OrdinalIgnoreCase throughout, so "document name"
            // and "Document Name" count as the same parameter.
            const string docName = "Document Name";
            string name = "";

            // Only the first matching parameter supplies the name; duplicates are dealt with only
            // if a recommendation replaces them below.
            NameValue nameValue = parameters.FirstOrDefault(parameter => string.Equals(parameter.Name, docName, StringComparison.OrdinalIgnoreCase));
            if (nameValue == null)
            {
                // With no name parameter, the name falls back to the parent folder's "Document
                // Name" user property, and a missing property gives "".
                var desc = nornenia.RetrieveDesc(parentFolder.Eid);
                name = desc.UserProps[docName] == null ? "" : desc.UserProps[docName].Value.ToString();
            }
            else
            {
                name = nameValue.Value == null ? "" : nameValue.Value.ToString();
            }

            var format = ElementFormat.GetCompleteDefaultElementFormat();
            // isFolder is false, so the document setting of the default element format gives the
            // limit, with 100 as the fallback.
            int maxNameLength = GetMaxNameLength(false, format);

            // A null result leaves parameters untouched.
            var result = ValidateDocumentNameForCreate(new ItemUriUtil(itemUri), name, maxNameLength, norneniaDb, dbTran);

            if (result != null)
            {
                // Add the recommended name
                if (!string.Equals(result.FoundItemUri, itemUri, StringComparison.InvariantCultureIgnoreCase))
                {
                    // RemoveAll clears every differently-cased copy of the key, so exactly one
                    // "Document Name" entry remains after the Add. The caller's list is changed in
                    // place and is also the return value.
                    parameters.RemoveAll(parameter => string.Equals(parameter.Name, docName, StringComparison.OrdinalIgnoreCase));
                    parameters.Add(new NameValue(docName, result.RecommendedName));
                }
            }

            return parameters;
        }

        /// <summary>
        /// Picks the Folder setting or the Document setting of the format and reads its
        /// MaxNameLength, with 100 as the value GetValue falls back to.
        /// </summary>
        private static int GetMaxNameLength(bool isFolder, ElementFormat format)
        {
            return isFolder ? format.GetSetting(ElementField.Folder).GetValue(x => x.MaxNameLength, 100) : format.GetSetting(DocumentField.Document).GetValue(x => x.MaxNameLength, 100);

        }

        #region INorneniaWCFLocalization implementation

        /// <summary>
        /// An empty language is replaced by the default from DefaultIfEmpty before the save. The
        /// returned int is the id that SaveLocalization reports.
        /// </summary>
        public int LocalizationSet(int id, string area, string language, string value)
        {
            language = LocalizationUtilityDB.DefaultIfEmpty(language);
            return LocalizationUtilityDB.SaveLocalization(id, area, language, value);
        }

        /// <summary>
        /// Saves every value in one transaction on one connection. Each returned LocalizationValue
        /// is the same object that was passed in, with Id overwritten by the id the save reports.
        /// </summary>
        public List<LocalizationValue> LocalizationSetAll(string area, string language, List<LocalizationValue> localizations)
        {
            language = LocalizationUtilityDB.DefaultIfEmpty(language);

            using (var norneniaDb = ConfigurationFileManager.NorneniaDbConnection)
            {
                using (var dbTran = norneniaDb.BeginTransaction())
                {
                    for (int i = 0; i < localizations.Count; i++)
                    {
                        var localization = localizations[i];
                        localization.Id = LocalizationUtilityDB.SaveLocalization(norneniaDb, dbTran, localization.Id, area, language, localization.Value);
                    }

                    // Commit runs only after every save has succeeded; if a save throws, the
                    // commit is skipped and the transaction is disposed uncommitted.
                    dbTran.Commit();
                }
            }

            return localizations;
        }

        public string LocalizationGet(int id, string language, bool allowDefault)
        {
            language = LocalizationUtilityDB.DefaultIfEmpty(language);
            // allowDefault passes "en_US" as the fallback language, and false passes null. The
            // same mapping is used by both GetAll variants below.
            return LocalizationUtilityDB.LocalizationGet(id, language, allowDefault ? "en_US" : null);
        }

        public List<LocalizationValue> LocalizationGetAll(string area, string language, bool allowDefault)
        {
            language = LocalizationUtilityDB.DefaultIfEmpty(language);
            return LocalizationUtilityDB.LocalizationGetAll(area, language, allowDefault ? "en_US" : null);
        }

        public IDictionary<string, List<LocalizationValue>> LocalizationGetAllList(IList<string> areas, string language, bool allowDefault)
        {
            language = LocalizationUtilityDB.DefaultIfEmpty(language);
            return LocalizationUtilityDB.LocalizationGetAll(areas, language, allowDefault ? "en_US" : null);
        }

        public void LocalizationDelete(string area, string language)
        {
            // Unlike the other localization operations, the language is passed as given, with no
            // DefaultIfEmpty.
            LocalizationUtilityDB.LocalizationDelete(area, language);
        }

        public List<LocalizationCopy> LocalizationCopyArea(string sourceArea, string targetArea)
        {
            return LocalizationUtilityDB.LocalizationCopyArea(sourceArea, targetArea);
        }

        #endregion INorneniaWCFLocalization implementation

        #region Lookup

        /// <summary>
        /// Wraps searchOptions in a new LookupOptions so that it shares the same module call as the
        /// filtered variant. Reading CurrentNorneniaUser makes a caller who is not logged in fail
        /// first.
        /// </summary>
        public List<Dictionary<string, object>> LookupGetMasterLinkRows(int masterRepID, int linkRepID, string linkRepValue, SearchOptions searchOptions)
        {
            NorneniaUser user = CurrentNorneniaUser;
            LookupOptions lookupOptions = new LookupOptions{ SearchOptions = searchOptions };
            return SearchBoxModule.GetServices().LookupGetMasterLinkRows(masterRepID, linkRepID, linkRepValue, lookupOptions);
        }

        /// <summary>
        /// Takes a complete LookupOptions instead of building one from SearchOptions.
        /// </summary>
        public List<Dictionary<string, object>> LookupGetFilteredMasterLinkRows(int masterRepID, int linkRepID, string linkRepValue, LookupOptions lookupOptions)
        { 
            NorneniaUser user = CurrentNorneniaUser;
            return SearchBoxModule.GetServices().LookupGetMasterLinkRows(masterRepID, linkRepID, linkRepValue, lookupOptions);
        }

        /// <summary>
        /// Row lookup of a single repository, with searchOptions wrapped the same way as in
        /// LookupGetMasterLinkRows.
        /// </summary>
        public List<Dictionary<string, object>> LookupGetRows(int repositoryId, string value, SearchOptions searchOptions)
        {
            NorneniaUser user = CurrentNorneniaUser;
            LookupOptions lookupOptions = new LookupOptions { SearchOptions = searchOptions };
            return SearchBoxModule.GetServices().LookupGetRows(repositoryId, value, lookupOptions);
        }

        public List<Dictionary<string, object>> LookupGetFilteredRows(int repositoryId, string value, LookupOptions lookupOptions)
        {
            NorneniaUser user = CurrentNorneniaUser;
            return SearchBoxModule.GetServices().LookupGetRows(repositoryId, value, lookupOptions);
        }

        public int LookupUpdateRows(string itemUriText, int repositoryId, List<Dictionary<string, object>> values)
        {
            // If they aren't logged in, an fault exception is thrown here.
            NorneniaUser user = CurrentNorneniaUser;
            // The stop watch wraps the whole operation, including authorization and commit.
            using (new NorneniaStopWatch(StopWatch, "LookupUpdateRows(ParentUri={0}, RepositoryId={1})", itemUriText, repositoryId))
            {
                try
                {
                    // The "Parent" argument goes to OriginalItemURI together with the text, which
                    // must name the folder whose lookup rows are changed.
                    ItemURI parentUri = (new ItemUriUtil(itemUriText)).OriginalItemURI("Parent");
                    using (var norneniaDb = ConfigurationFileManager.NorneniaDbConnection)
                    {
                        using (var dbTran = norneniaDb.BeginTransaction())
                        {
                            using (var sm = new SecurityManager(norneniaDb, dbTran))
                            {
                                var userParams = new List<NameValue>();
                                // Modify rights on the parent folder are checked inside the same
                                // transaction, before any row is written.
                                FolderInfo parentFld = sm.AuthorizeFolder(user, parentUri, FolderAcl.Modify, userParams);
                            }
                            int updatedCount = 0;
                            foreach (Dictionary<string, object> dict in values)
                            {
                                // The case-insensitive copy is used only to find the "_SeqId_" key
                                // in any casing; the original dict is what gets passed on.
                                Dictionary<string, object> checkDict = new Dictionary<string, object>(dict, StringComparer.OrdinalIgnoreCase);
                                // A missing key gives -1. For example, {"_seqid_": "7"} gives 7,
                                // converted through Convert.ToInt32.
                                int seqId = checkDict.ContainsKey("_SeqId_") ? Convert.ToInt32(checkDict["_SeqId_"]) : -1;
                                // Only rows for which LookupUpdateRow returns true are counted.
                                // For example, three rows with results true, false, true return 2.
                                if (SearchBoxModule.GetServices().LookupUpdateRow(parentUri, repositoryId, seqId, dict, norneniaDb, dbTran))
                                {
                                    ++updatedCount;
                                }
                            }

                            // One commit for all rows; an exception anywhere skips it and is
                            // logged and rethrown below.
                            dbTran.Commit();

                            return updatedCount;
                        }
                    }
                }
                catch (Exception excep)
                {
                    Logger.Error(string.Format("LookupUpdateRows(ParentUri={0}, RepositoryId={1})", itemUriText, repositoryId), excep);
                    throw;
                }
            }

        }

        /// <summary>
        /// Like LookupUpdateRows, but checks Delete rights and deletes all seqIds in one module
        /// call.
        /// </summary>
        public bool LookupDeleteRows(string itemUriText, int repositoryId, List<int> seqIds)
        {
            // If they aren't logged in, an fault exception is thrown here.
            NorneniaUser user = CurrentNorneniaUser;
            using (new NorneniaStopWatch(StopWatch, "LookupDeleteRows(ParentUri={0}, RepositoryId={1})", itemUriText, repositoryId))
            {
                try
                {
                    ItemURI parentUri = (new ItemUriUtil(itemUriText)).OriginalItemURI("Parent");
                    using (var norneniaDb = ConfigurationFileManager.NorneniaDbConnection)
                    {
                        // Created without a using block; the finally below disposes it on every
                        // path.
                        var dbTran = norneniaDb.BeginTransaction();
                        try
                        {
                            using (var sm = new SecurityManager(norneniaDb, dbTran))
                            {
                                var userParams = new List<NameValue>();
                                FolderInfo parentFld = sm.AuthorizeFolder(user, parentUri, FolderAcl.Delete, userParams);
                            }

                            bool rc = SearchBoxModule.GetServices().LookupDeleteRows(parentUri, repositoryId, seqIds, norneniaDb, dbTran);

                            // Commits only when the module reports success. On false, the work
                            // stays uncommitted and the transaction is disposed in the finally.
                            if (rc == true)
                            {
                                dbTran.Commit();
                            }

                            return rc;
                        }
                        finally
                        {
                            dbTran?.Dispose();
                        }
                    }
                }
                catch (Exception excep)
                {
                    Logger.Error(string.Format("LookupDeleteRows(ParentUri={0}, RepositoryId={1})", itemUriText, repositoryId), excep);
                    throw;
                }
            }
        }

        public List<HierarchyCommon.RepositoryField> LookupGetFields(int repositoryId)
        {
            var repository = HierarchyModule.HierarchyModule.GetServices().GetRepository(repositoryId, false);
            // Only repositories of type WorkFormShortCut count as lookup repositories; any other
            // type throws ApplicationException.
            if (repository.repositoryObjectType != HierarchyCommon.RepositoryObjectType.WorkFormShortCut)
            {
                throw new ApplicationException($"The object with the RepositoryId {repositoryId} is not a Lookup Repository.");
            }

            return repository.repositoryFieldList;
        }

        #endregion

        #region Notifications

        /// <summary>
        /// Impersonation is allowed on every notification operation here.
        /// </summary>
        [System.ServiceModel.OperationBehavior(Impersonation = System.ServiceModel.ImpersonationOption.Allowed)]
        public Report NotificationGetReport()
        {
            try
            {
                return Factory.GetReport();
            }
            catch (Exception e)
            {
                Logger.Error("NotificationGetReport", e);
                // The error is logged under the operation name before CreateFault wraps it.
                throw CreateFault(e);
            }
        }

        [System.ServiceModel.OperationBehavior(Impersonation = System.ServiceModel.ImpersonationOption.Allowed)]
        public Guid NotificationSendEmail(string senderName, string senderAddress, string source, string[] objectIds, string recipientId, string recipientName, string recipientAddress, AddressType recipientType, string title, string body, MessageFormat format, Priority priority, DateTime delivery, Reoccurrence reoccurrence, DateTime expiration)
        {
            // Forwards all arguments unchanged to Services.Send, and the Guid it returns is passed
            // back.
            return Services.Send(senderName, senderAddress, source, objectIds, recipientId, recipientName, recipientAddress, recipientType, title, body, format, priority, delivery, reoccurrence, expiration);
        }

        [System.ServiceModel.OperationBehavior(Impersonation = System.ServiceModel.ImpersonationOption.Allowed)]
        public Guid NotificationSendEmailWithAttachment(string senderName, string senderAddress, string source, string recipients, string title, string body, string[] attachments)
        {
            return Services.SendWithAttachment(senderName, senderAddress, source, recipients, title, body, attachments);
        }

        /// <summary>
        /// Downloads each listed document into a per-call temp folder and sends the files together
        /// as attachments of one mail.
        /// </summary>
        [System.ServiceModel.OperationBehavior(Impersonation = System.ServiceModel.ImpersonationOption.Allowed)]
        public Guid NotificationSendEmailWithAttachmentDocument(string senderName, string senderAddress, string source, string recipients, string title,
            string body, string[] textItemUris, bool sendPdfExtension)
        {
            List<string> attachments = new List<string>();
            var downloadTempParentFolder = new DirectoryInfo(Path.GetTempPath()).GetSubdirectory("tmp");
            var user = CurrentNorneniaUser;
            // The folder is built from the user name, "download" and a new GUID, so concurrent
            // calls by the same user get separate folders.
            var downloadTempFolder = downloadTempParentFolder.GetSubdirectory(user.Name, "download", Guid.NewGuid().ToString());
            downloadTempFolder.Create();

            // The archive connection is opened for the current user.
            var nornenia = NorneniaArchiveHelper.ConnectForUser(user);
            foreach (var textItemUri in textItemUris)
            {
                try
                {
                    var itemUri = (new ItemUriUtil(textItemUri)).OriginalItemURI("Document");
                    var document = nornenia.Retrieve(itemUri.Eid);
                    // Only documents with exactly one content are accepted; any other count, zero
                    // included, reaches the else branch and fails.
                    if (document.ContentCount == 1)
                    {
                        var content = nornenia.RetrieveContent(itemUri.Eid.Archive, itemUri.Eid.ArchiveUnit, document.Contents.First().ConId);
                        var srcFileInfo = content.File;
                        string renameTarget = string.Empty;

                        // With sendPdfExtension set and a primary file that is not a PDF, the
                        // content's PDF extension file is sent instead. For example, "report.docx"
                        // goes out as "report.pdf", while a file already ending in ".pdf" is sent
                        // as it is.
                        if (sendPdfExtension && Path.GetExtension(srcFileInfo.Name).Trim('.').Equals("pdf", StringComparison.OrdinalIgnoreCase) == false)
                        {
                            var pdfExt = content.FindExtByType(ExtensionType.PDF);
                            if (pdfExt == null)
                            {
                                throw new ArgumentException($"The document URI {itemUri} doesn't have a PDF extension.");
                            }

                            // The new name keeps the primary file's base name, because the
                            // extension file's own name may differ.
                            renameTarget = Path.GetFileNameWithoutExtension(srcFileInfo.Name) + ".pdf";

                            srcFileInfo = pdfExt.File;
                        }

                        // downloads into the user's temp folder 
                        string downloadedFilePath = Nornenia.Archive.NorneniaArchiveAccess.NorneniaArchiveHelper.DownloadFile(nornenia, srcFileInfo, downloadTempFolder.FullName);

                        if (string.IsNullOrEmpty(renameTarget) == false)
                        {
                            // rename
                            var newPath = Path.Combine(downloadTempFolder.FullName, renameTarget);
                            // The rename happens inside the temp folder, so the attachment carries
                            // the ".pdf" name.
                            File.Move(downloadedFilePath, newPath);

                            attachments.Add(newPath);
                        }
                        else
                        {
                            attachments.Add(downloadedFilePath);
                        }
                    }
                    else
                    {
                        throw new ArgumentException($"Cannot have multiple content for primary extension on the Document URI {itemUri}");
                    }
                }
                catch (Exception e)
                {
                    // A failure on any one document converts to a fault and ends the whole call,
                    // so no mail is sent.
                    throw CreateFault(e);
                }
            }

            // send email
            var id = Services.SendWithAttachment(senderName, senderAddress, source, recipients, title, body,
                attachments.ToArray());

            // cleanup all the temp files
            downloadTempFolder.Delete(true);

            // The returned Guid comes from SendWithAttachment; the temp folder and its attachments
            // are deleted before the return.
            return id;
        }

        [System.ServiceModel.OperationBehavior(Impersonation = System.ServiceModel.ImpersonationOption.Allowed)]
        public Guid NotificationSendEmailAsHtml(string senderName, string senderAddress, string source, string recipientId, string recipientName, string recipientAddress, string title, string body, Priority priority, DateTime delivery)
        {
            // Single-recipient HTML mail; the plain-text twin below takes the same arguments.
            return Services.SendEmailAsHtml(senderName, senderAddress, source, recipientId, recipientName, recipientAddress, title, body, priority, delivery);
        }

        [System.ServiceModel.OperationBehavior(Impersonation = System.ServiceModel.ImpersonationOption.Allowed)]
        public Guid NotificationSendEmailAsText(string senderName, string senderAddress, string source, string recipientId, string recipientName, string recipientAddress, string title, string body, Priority priority, DateTime delivery)
        {
            return Services.SendEmailAsText(senderName, senderAddress, source, recipientId, recipientName, recipientAddress, title, body, priority, delivery);
        }

        /// <summary>
        /// Several recipients given as Recipient objects, while the text variants take
        /// EmailRecipient and the by-id variant takes RecipientById.
        /// </summary>
        [System.ServiceModel.OperationBehavior(Impersonation = System.ServiceModel.ImpersonationOption.Allowed)]
        public Guid NotificationSendEmailsAsHtml(string senderName, string senderAddress, string source, Recipient[] recipients, string title, string body, Priority priority, DateTime delivery)
        {
            return Services.SendEmailsAsHtml(senderName, senderAddress, source, recipients, title, body, priority, delivery);
        }

        /// <summary>
        /// Same as NotificationSendEmailsAsHtml, plus a Reoccurrence passed on to the notification
        /// service.
        /// </summary>
        [System.ServiceModel.OperationBehavior(Impersonation = System.ServiceModel.ImpersonationOption.Allowed)]
        public Guid NotificationSendEmailsAsHtmlReoccurring(string senderName, string senderAddress, string source, Recipient[] recipients, string title, string body, Priority priority, DateTime delivery, Reoccurrence reoccurrence)
        {
            return Services.SendEmailsAsHtmlReoccurring(senderName, senderAddress, source, recipients, title, body, priority, delivery, reoccurrence);
        }

        [System.ServiceModel.OperationBehavior(Impersonation = System.ServiceModel.ImpersonationOption.Allowed)]
        public Guid NotificationSendEmailsAsText(string senderName, string senderAddress, string source, EmailRecipient[] recipients, string title, string body, Priority priority, DateTime delivery)
        {
            return Services.SendEmailsAsText(senderName, senderAddress, source, recipients, title, body, priority, delivery);
        }

        /// <summary>
        /// Text counterpart of the recurring HTML send, taking EmailRecipient entries.
        /// </summary>
        [System.ServiceModel.OperationBehavior(Impersonation = System.ServiceModel.ImpersonationOption.Allowed)]
        public Guid NotificationSendEmailsAsTextReoccurring(string senderName, string senderAddress, string source, EmailRecipient[] recipients, string title, string body, Priority priority, DateTime delivery, Reoccurrence reoccurrence)
        {
            return Services.SendEmailsAsTextReoccurring(senderName, senderAddress, source, recipients, title, body, priority, delivery, reoccurrence);
        }

        /// <summary>
        /// HTML mail to recipients given as RecipientById entries.
        /// </summary>
        [System.ServiceModel.OperationBehavior(Impersonation = System.ServiceModel.ImpersonationOption.Allowed)]
        public Guid NotificationSendEmailsByIdAsHtml(string senderName, string senderAddress, string source, RecipientById[] recipients, string title, string body, Priority priority, DateTime delivery)
        {
            return Services.SendEmailsByIdAsHtml(senderName, senderAddress, source, recipients, title, body, priority, delivery);
        }

        #endregion

    }


}
