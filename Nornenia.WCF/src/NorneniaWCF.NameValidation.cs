/*
 * Provides service operations on the NorneniaWCF partial class: moving several archived documents
 * into one folder, reading an item's cloud sync attributes, passing item notes through to the
 * result box module, and checking whether a proposed child name is free. The four Validate*Name
 * methods work out the parent folder or folders and pass them to findUniqueNameForNewChildElement.
 * That method shortens an overlong name, then keeps adding a larger suffix number until
 * findItemByName finds no match under any parent. findItemByName checks documents first, then
 * hierarchy items, then Type1 item links in both directions. The last three helpers read a stored
 * path value, either from an in-memory item or from an archived document's description.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using HierarchyModule;
using inPoint.Common;
using Nornenia.API;
using Nornenia.Archive;
using Nornenia.Archive.Common;
using Nornenia.DB; using static Nornenia.DB.DBAccess;
using Nornenia.Extensions;
using Nornenia.Security;
using Nornenia.Unify.Common;
using Nornenia.WCF.Cloud;
using workplace;
using workplace.AccessControlModule;
using wpcommon;
using DataAccess = HierarchyModule.DataAccess;

namespace Nornenia.WCF
{
    public partial class NorneniaWCF : INorneniaWCF, INorneniaWCFinternal
    {
        [System.ServiceModel.OperationBehavior(Impersonation = System.ServiceModel.ImpersonationOption.Allowed)]
        public bool DocumentMoveMultiple(List<string> sourceDocumentItemURIs, string targetFolderItemURI, ArchiveOptions options = null)
        {
            NorneniaUser currentNorneniaUser = CurrentNorneniaUser;
            // The target must resolve to an item that is not a document; both checks report the
            // same message.
            ItemURI targetFolderURI = new ItemUriUtil(targetFolderItemURI).VerifyNoDocument("Cannot move multiple documents into one document.").OriginalItemURI("Cannot move multiple documents into one document.");

            // The target's hierarchy level must have a document level, because that level's
            // repository archive ID is used to bind the archive connection below.
            HierarchyLevel targetFolderLevel = HierarchyModule.HierarchyModule.Instance.GetHierarchyLevel(targetFolderURI.HierarchyID, targetFolderURI.LevelID);
            if (!targetFolderLevel.HasDocumentLevel)
                throw new ArgumentException("Target folder is not a folder.");

            // The connection, transaction, trigger command and security manager all share one
            // transaction, so every move in the batch is committed together at the end; if any
            // step throws, Commit is never reached.
            using (NorneniaDBConnection dbConn = ConfigurationFileManager.NorneniaDbConnection)
            using (IDbTransaction dbTran = dbConn.BeginTransaction())
            using (NorneniaDBCommand cmd = DataAccess.CmdGetSetFtTriggerState(dbTran, dbConn))
            using (SecurityManager securityManager = new SecurityManager(dbConn, dbTran))
            {
                INorneniaArchive pa = NorneniaArchiveHelper.ConnectForUser(currentNorneniaUser, FindClientHost());
                // The archive connection is bound to the same connection and transaction, so its
                // writes belong to the batch.
                pa.SetDbConnection(targetFolderLevel.DocumentLevel.Repository.archiveID, dbConn, dbTran);
                
                archive(pa, options);

                // The trigger state command runs for the current user with @webUser set to true
                // before the moves, and again with false after them; if a move throws, the second
                // call is skipped along with the commit.
                cmd.SetParamValue("@userId", currentNorneniaUser.Id.Value);
                cmd.SetParamValue("@webUser", true);
                cmd.ExecuteNonQuery();

                foreach (var sourceDocumentURI in sourceDocumentItemURIs?.Select(p => new ItemURI(p)))
                {
                    // Only items carrying an EID can be moved, so the first one without an EID
                    // aborts the whole batch, including moves already made in this loop.
                    if (!sourceDocumentURI.HasEid)
                        throw new ArgumentException(string.Format("Cannot move nonarchived document '{0}.", sourceDocumentURI));

                    move(currentNorneniaUser, pa, securityManager, sourceDocumentURI, targetFolderURI, dbConn, dbTran, null);
                    // Cached security data for each moved document is cleared as soon as that move
                    // is done.
                    SecurityManager.CacheClearSecurity(sourceDocumentURI);
                }

                cmd.SetParamValue("@userId", currentNorneniaUser.Id.Value);
                cmd.SetParamValue("@webUser", false);
                cmd.ExecuteNonQuery();

                dbTran.Commit();
            }
            return true;
        }
        /// <summary>
        /// Authorizes Read and View on the document, then returns the attributes of its cloud sync
        /// record as strings. It returns null when there is no record or the record is not filled,
        /// and every exception is wrapped by CreateAndLogFault.
        /// </summary>
        public Dictionary<string, string> CloudItemFind(string itemUri)
        {
            try
            {
                ItemURI iURI = CreateItemUri(itemUri, false, false, "Find cloud item");
                EID eid = iURI.Eid;

                NorneniaUser user = CurrentNorneniaUser;
                using (NorneniaDBConnection dbConn = ConfigurationFileManager.CreateDbConnection(eid.Archive))
                using (SecurityManager securityManager = new SecurityManager(dbConn, null))
                {
                    DALCloud dal = new DALCloud(ConfigurationFileManager.NorneniaDbSchema);
                    // Authorization runs before the sync record is read.
                    DocumentLink documentLink = securityManager.AuthorizeDocument(user, iURI, new List<DocumentAcl> { DocumentAcl.Read, DocumentAcl.View }, true, null);
                    CloudSyncO365 cloudSync = dal.GetCloudSyncO365(dbConn, null, eid);
                    if (cloudSync != null && cloudSync.IsFilled)
                    {
                        Dictionary<string, object> attributes = new Dictionary<string, object>();
                        cloudSync.GetAttributes(attributes);
                        Dictionary<string, string> dict = new Dictionary<string, string>();
                        foreach (var attr in attributes)
                        {
                            // Attribute values that are not strings are stored as null, because of
                            // the "as string" cast.
                            dict[attr.Key] = attr.Value as string;
                        }
                        return dict;
                    }
                }
                return null;
            }
            catch (Exception ex)
            {
                throw CreateAndLogFault(ex, "Cannot find item '" + itemUri + "' on cloud.", "Find cloud item");
            }
        }
        /// <summary>
        /// The four notes operations pass their arguments straight to the ResultBoxModule singleton
        /// and return its result.
        /// </summary>
        [System.ServiceModel.OperationBehavior(Impersonation = System.ServiceModel.ImpersonationOption.Allowed)]
        public ItemNotes ItemGetNotes(ItemURI uri)
        {
            return workplace.resultbox.ResultBoxModule.Instance.GetItemNotes(uri);
        }
        [System.ServiceModel.OperationBehavior(Impersonation = System.ServiceModel.ImpersonationOption.Allowed)]
        public bool ItemInsertNotes(ItemURI itemUri, ItemNotes itemNotes)
        {
            return workplace.resultbox.ResultBoxModule.Instance.InsertItemNotes(itemUri, itemNotes);
        }
        [System.ServiceModel.OperationBehavior(Impersonation = System.ServiceModel.ImpersonationOption.Allowed)]
        public bool ItemUpdateNotes(ItemURI itemUri, ItemNotes itemNotes)
        {
            return workplace.resultbox.ResultBoxModule.Instance.UpdateItemNotes(itemUri, itemNotes);
        }
        [System.ServiceModel.OperationBehavior(Impersonation = System.ServiceModel.ImpersonationOption.Allowed)]
        public bool ItemSaveNotes(ItemURI uri, ItemNotes itemNotes)
        {
            return workplace.resultbox.ResultBoxModule.Instance.SaveItemNotes(uri, itemNotes);
        }
        /// <summary>
        /// Checks a new document's name against its single parent folder, with mustBeDocument set
        /// to true. ctx supplies the connection and transaction for the lookup.
        /// </summary>
        public NameUnique ValidateDocumentNameForCreate(ItemUriUtil parentElement, string webDavName, int maxLength, NorneniaDBConnection dbConn = null, IDbTransaction dbTran = null)
        {
            ItemUriUtil parentFolder = parentElement.VerifyNoDocument("Invalid parent folder");
            using (DBContext ctx = ConfigurationFileManager.CreateOrShareConnection(dbConn, dbTran, false))
            {
                return findUniqueNameForNewChildElement(new[] { parentElement.ItemURI("Invalid parent folder").GetLinkedItemUri() }, webDavName, true, maxLength, ctx.Connection, ctx.Transaction);
            }
        }
        /// <summary>
        /// Same check as the document variant, except mustBeDocument is false, for a new element or
        /// folder.
        /// </summary>
        public NameUnique ValidateElementNameForCreate(ItemUriUtil parentElement, string webDavName, int maxLength, NorneniaDBConnection dbConn = null, IDbTransaction dbTran = null)
        {
            var parentFolder = parentElement.VerifyNoDocument("Invalid parent folder");
            using (DBContext ctx = ConfigurationFileManager.CreateOrShareConnection(dbConn, dbTran, false))
            {
                return findUniqueNameForNewChildElement(new[] { parentElement.ItemURI("Invalid parent folder").GetLinkedItemUri() }, webDavName, false, maxLength, ctx.Connection, ctx.Transaction);
            }
        }
        /// <summary>
        /// A document may be linked under several parents, so for an update its name is checked
        /// against every parent that document_GetParentItems returns.
        /// </summary>
        public NameUnique ValidateDocumentNameForUpdate(ItemUriUtil document, string webDavName, int maxLength, NorneniaDBConnection dbConn = null, IDbTransaction dbTran = null)
        {
            var sourceDocument = document.VerifyDocument("Invalid update document");
            using (DBContext ctx = ConfigurationFileManager.CreateOrShareConnection(dbConn, dbTran, false))
            {
                var parentItems = document_GetParentItems(document, true, ctx.Connection, ctx.Transaction, null).ToArray();
                _log.Debug(() => "ValidateDocumentNameForUpdate - parentItems: " + parentItems.Select(p => p.ShortUrl).SimpleJoin(";"));
                return findUniqueNameForNewChildElement(parentItems.Select(p => p.GetLinkedItemUri()).ToArray(), webDavName, true, maxLength, ctx.Connection, ctx.Transaction);
            }
        }

        /// <summary>
        /// Update check for an element or folder: the name is checked under every parent that
        /// element_GetParentItems returns, with mustBeDocument false.
        /// </summary>
        public NameUnique ValidateElementNameForUpdate(ItemUriUtil element, string webDavName, int maxLength, NorneniaDBConnection dbConn = null, IDbTransaction dbTran = null)
        {
            var sourceElement = element;
            sourceElement.VerifyNoDocument("Invalid update element/folder");
            using (DBContext ctx = ConfigurationFileManager.CreateOrShareConnection(dbConn, dbTran, false))
            {
                var parentItems = element_GetParentItems(sourceElement, true, ctx.Connection, ctx.Transaction, null).ToArray();
                _log.Debug(() => "ValidateElementNameForUpdate - parentItems: " + parentItems.Select(p => p.ShortUrl).SimpleJoin(";"));
                return findUniqueNameForNewChildElement(parentItems.Select(p => p.GetLinkedItemUri()).ToArray(), webDavName, false, maxLength, ctx.Connection, ctx.Transaction);
            }
        }

        /// <summary>
        /// Returns null when webDavName is free as given. Otherwise it returns a NameUnique whose
        /// RecommendedName is the name to use, and whose FoundItemUri is the ShortUrl of the first
        /// clashing item, if any.
        /// </summary>
        private NameUnique findUniqueNameForNewChildElement(ItemURI[] parentFolderUris, string webDavName, bool mustBeDocument, int maxLength, NorneniaDBConnection dbConn, IDbTransaction dbTran)
        {
            // Any character that RemoveInvalidFileNameCharacters would strip makes the name
            // invalid, so it is rejected outright rather than cleaned.
            if (Utilities.RemoveInvalidFileNameCharacters(webDavName) != webDavName)
                throw new Exception("Invalid name '" + webDavName + "' : it contains invalid characters.");

            var result = new NameUnique();
            var extension = _nameBuilder.GetExtension(mustBeDocument, webDavName);
            var name = _nameBuilder.GetFileNameWithoutExtension(webDavName, extension);
            // Parents are mapped to their linked URIs, with nulls and duplicates dropped, so each
            // folder is searched only once.
            var parentFolderItemUris = parentFolderUris.Select(p => p.GetLinkedItemUri()).WhereNotNull().Distinct().ToArray();

            // An overlong name is rebuilt with no suffix to fit maxLength and recorded as the
            // recommendation. The base name is then taken again from the shortened result, so
            // later suffixes build on the shortened form.
            if (webDavName.Length > maxLength)
            {
                webDavName = _nameBuilder.BuildName(name, null, extension, maxLength);
                result.RecommendedName = webDavName;
                name = _nameBuilder.GetFileNameWithoutExtension(webDavName, extension);
            }

            using (DBContext ctx = ConfigurationFileManager.CreateOrShareConnection(dbConn, dbTran, false))
            {
                var pa = NorneniaArchiveConnect.GetNorneniaArchiveAnonymous();
                int suffixNumber = 0;
                do
                {
                    // Parents are searched in order, and the first match in any parent counts as a
                    // clash.
                    var foundItemUri = parentFolderItemUris
                        .Select(parentFolderItemUri => findItemByName(ctx, pa, parentFolderItemUri, webDavName))
                        .FirstOrDefault(p => p != null);
                    if (foundItemUri == null)
                    {
                        // Null means the requested name was free as given; a result object is
                        // returned only when a suffix had to be added or the name was shortened.
                        if (suffixNumber == 0 && result.RecommendedName == null)
                            return null;
                        // Example: "a.txt" exists. On the first pass a clash is found,
                        // FoundItemUri is set and suffixNumber becomes 1. If the suffix-1 name is
                        // free on the next pass, it is returned as RecommendedName.
                        result.RecommendedName = webDavName;
                        return result;
                    }
                    // Only the first clash is recorded; later clashes on suffixed names leave
                    // FoundItemUri unchanged.
                    if (string.IsNullOrEmpty(result.FoundItemUri))
                        result.FoundItemUri = foundItemUri.ShortUrl;
                    webDavName = _nameBuilder.BuildName(name, ++suffixNumber, extension, maxLength);
                } while (webDavName.Length <= maxLength);
                throw new Exception("Cannot find unique name for " + webDavName + ". Parent item paths: " + string.Join("; ", parentFolderUris.Select(p => p.ShortUrl)));
            }
        }

        /// <summary>
        /// Lookups are tried in a fixed order, and a later source is consulted only when the
        /// earlier ones found nothing: documents by name, hierarchy items by name, then Type1 links
        /// in each direction.
        /// </summary>
        private ItemURI findItemByName(DBContext ctx, INorneniaArchive pa, ItemURI parentFolderItemUri2, string webDavName)
        {
            var doc = workplace.server.docdeskmodule.DocDeskModule.Instance.FindDocumentByName(ctx, pa, parentFolderItemUri2, webDavName);
            if (doc == null)
                doc = HierarchyModule.HierarchyModule.Instance.FindItemByName(ctx, parentFolderItemUri2, webDavName);
            if (doc == null)
            {
                // Looks at Type1 links that target the folder and keeps the first one whose source
                // item's first parent equals the folder's ItemID. The link item's URI is used as
                // the match.
                var link = ItemLink_GetLinksToTarget(parentFolderItemUri2, ctx.Connection, ctx.Transaction, ItemLinkType.Type1).Select(p => new { link = p, parentItem = child_GetParentItems(p.SourceItemURI).FirstOrDefault() }).WhereNotNull().FirstOrDefault(p => p.parentItem == parentFolderItemUri2.ItemID);
                if (link != null)
                    doc = new ItemURI(link.link.LinkItemUri);
            }
            if (doc == null)
            {
                // Looks at Type1 links that start from the folder and keeps the first one whose
                // link item's first parent equals the folder's ItemID. That link item URI is
                // returned directly.
                var elm = ItemLink_GetLinksFromSource(parentFolderItemUri2, ctx.Connection, ctx.Transaction, ItemLinkType.Type1).Select(p => new { link = p, childItem = child_GetParentItems(p.LinkItemUri).FirstOrDefault() }).WhereNotNull().FirstOrDefault(p => p.childItem == parentFolderItemUri2.ItemID);
                if (elm != null)
                    return new ItemURI(elm.link.LinkItemUri);
            }
            return doc;
        }

        /// <summary>
        /// An item without an EID lives only in memory, so its path is read from the item's
        /// properties; an archived item's path comes from its document description.
        /// </summary>
        private string child_GetParentPath(INorneniaArchive pa, ItemUriUtil child)
        {
            if (!child.OriginalItemURI("Called child_GetParentPath without document.").HasEid)
                return mem_GetParentPath(child);

            return aw_GetDocParentPath(pa, child);
        }

        private string mem_GetParentPath(ItemUriUtil child)
        {
            var access = GetItem(child.OriginalItemURI("Failed to get memory item data."));
            // A missing item, a missing PATH property or a non-string value all yield an empty
            // string.
            return access?.Item.Properties[Unify.Common.MetadataDC.PATH]?.Value as string ?? "";
        }

        private static string aw_GetDocParentPath(INorneniaArchive pa, ItemUriUtil child)
        {
            int eidVer = child.OriginalItemURI("Failed to read document description.").EidVersion;
            EID eid = child.OriginalItemURI("Failed to read document description.").Eid;
            // An EidVersion greater than zero reads that specific version's description; otherwise
            // the overload without a version is used.
            IDocumentDescription desc = (eidVer > 0) ? pa.RetrieveDesc(eid, eidVer) : pa.RetrieveDesc(eid);
            // A missing description yields an empty string, as does a missing PATH value, through
            // the supplied default.
            return desc?.GetUserValue(Unify.Common.MetadataDC.PATH, "") ?? "";
        }
    }
}
