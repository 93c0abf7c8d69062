/*
 * Validates item links and shortcuts, checks a user's access on item URIs, parses item URIs, and
 * recomputes and stores the status flags shown for an item. ValidateLinkTarget handles documents
 * (with an Eid) and shortcuts (without one) differently, and reports conflicts through
 * cyroRelException tagged with the caller's member name. RefreshItemStatus reads shares,
 * reminders, subscriptions, notes, links and archive extensions over one database connection, ORs
 * them into an ItemStatuses value, and writes it back through HierarchyModule. SetItemStatuses
 * first resolves the original item URI, and skips items in a site hierarchy before writing inside
 * a transaction.
 */
using HierarchyModule;
using HierarchyModule.ItemLinks;
using Nornenia.API;
using Nornenia.Unify.Common;
using Nornenia.Unify.CommonItemURI;
using NameValue = Nornenia.API.NameValue;
using System;
using System.Collections.Generic;
using System.ServiceModel.Activation;
using System.Linq;
using System.Web;
using workplace.server.docdeskmodule;
using Nornenia.DB; using static Nornenia.DB.DBAccess;

namespace Nornenia.Unify.WCF
{
    public partial class UnifyWcf : IUnifyWcf, IUnifyFeed
    {
        #region Util functions
        /// <summary>
        /// Rejects a link or shortcut that would duplicate an existing document link or create a
        /// cycle; throws cyroRelException with the calling member's name.
        /// </summary>
        private void ValidateLinkTarget(
            NorneniaUser norneniaUser,
            HierarchyModule.ItemLinks.ItemLinkDataAccess itemLinkDataAccess,
            Nornenia.API.ItemURI source,
            Nornenia.API.ItemURI target,
            NorneniaDBConnection dbConnection = null,
            System.Data.IDbTransaction transaction = null,
            [System.Runtime.CompilerServices.CallerMemberName]
            string exceptionFunctionName = "")
        {
            if (target.HasEid) // Only check Eid elements
            {
                // The Select is deferred, so TargetShortUrl is only converted to a common item URI
                // when Any runs below, while target.EidVersion is zero. A null result from
                // FindForTarget leaves links null, and the later check then sees no conflict.
                var links = itemLinkDataAccess.FindForTarget(norneniaUser.TenantId, source.ShortItemUrl, source.TextEid, null, null)?.Select(x => x.TargetShortUrl.CommonItemUriFromShortItemUrl());

                // This ordinal comparison of short item URLs runs before any stored link is
                // examined, so a self-link fails even when no links exist yet.
                if (string.Equals(source.ShortItemUrl, target.ShortItemUrl))
                {
                    var msg = string.Format(TextResource.ItemAlreadyLinkedToItself, target);
                    throw new cyroRelException(cyroRelStatus.Unify_ItemURI_Conflicting, msg, exceptionFunctionName);
                }

                var originalVersion = target.EidVersion;
                try
                {
                    // Target belongs to the caller and is changed here only for the comparison;
                    // the finally block restores the version whether or not the conflict exception
                    // is thrown.
                    target.EidVersion = 0;
                    // A conflict is raised when an existing link points at any version of the
                    // same document, including links stored with version 0.
                    if (links?.Any(l => l.HasEid && l.IsSameDocInvariant(target)) == true)
                    {
                        var msg = string.Format(TextResource.LinksDocAlreadyExistReFile, target);
                        throw new cyroRelException(cyroRelStatus.Unify_ItemURI_Conflicting, msg, exceptionFunctionName);
                    }
                }
                finally
                {
                    target.EidVersion = originalVersion;
                }
            }

            // Only check Shortcuts
            if (!target.HasEid)
            {
                // Shortcuts are refused when the target is a child of the source or equal to it
                // ignoring case. Only then does the code query the database for longer recursion
                // chains.
                if (target.IsChild(source) || source.Equals(target, true, StringComparison.InvariantCultureIgnoreCase))
                {
                    string err = TextResource.Error_Shortcut_SourceTargetRecursion;
                    throw new cyroRelException(cyroRelStatus.Hierarchy_URLConflict, err, exceptionFunctionName);
                }
                else if (itemLinkDataAccess.FindShortcutRecursion(norneniaUser.TenantId, source.ShortUrl, target.ShortUrl, out List<ItemLink> recursionLinks, dbConnection, transaction))
                {
                    // Item already exists somewhere
                    string links = string.Join(",", recursionLinks.Select(l => l.SourceShortUrl));
                    // The source URLs of the links that close the loop are joined with commas and
                    // placed between the resource text and ")", for example "...a,b)".
                    string err = TextResource.Error_Shortcut_AlreadyExists + links + ")";
                    throw new cyroRelException(cyroRelStatus.Hierarchy_URLConflict, err, exceptionFunctionName);
                }
            }
        }

        /// <summary>
        /// Needs Modify (plus Delete when delete is true) on uri1 and Read on uri2, using document
        /// ACLs when the URI has an Eid and folder ACLs otherwise. A null URI skips its check, and
        /// the results of the Authorize calls are not used, so the method matters only for the
        /// effect of those calls.
        /// </summary>
        private static void ApplyItemAccess(NorneniaUser norneniaUser, Nornenia.API.ItemURI uri1, Nornenia.API.ItemURI uri2, workplace.AccessControlModule.SecurityManager security, bool delete)
        {
            if (uri1 != null)
            {
                List<NameValue> paramsValues = new List<NameValue>();
                if (delete)
                {
                    if (uri1.HasEid)
                    {
                        var item1 = security.AuthorizeDocument(norneniaUser, uri1, new List<Nornenia.Security.DocumentAcl>() { Nornenia.Security.DocumentAcl.Modify, Nornenia.Security.DocumentAcl.Delete }, true, paramsValues);
                    }
                    else
                    {
                        var item1 = security.AuthorizeFolder(norneniaUser, uri1, new List<Nornenia.Security.FolderAcl>() { Nornenia.Security.FolderAcl.Modify, Nornenia.Security.FolderAcl.Delete }, true, paramsValues);
                    }
                }
                else
                {
                    if (uri1.HasEid)
                    {
                        var item1 = security.AuthorizeDocument(norneniaUser, uri1, new List<Nornenia.Security.DocumentAcl>() { Nornenia.Security.DocumentAcl.Modify }, true, paramsValues);
                    }
                    else
                    {
                        var item1 = security.AuthorizeFolder(norneniaUser, uri1, new List<Nornenia.Security.FolderAcl>() { Nornenia.Security.FolderAcl.Modify }, true, paramsValues);
                    }
                }


            }
            if (uri2 != null)
            {
                if (uri2.HasEid)
                {
                    var item1 = security.AuthorizeDocument(norneniaUser, uri2, new List<Nornenia.Security.DocumentAcl>() { Nornenia.Security.DocumentAcl.Read }, true);
                }
                else
                {
                    var item1 = security.AuthorizeFolder(norneniaUser, uri2, new List<Nornenia.Security.FolderAcl>() { Nornenia.Security.FolderAcl.Read }, true);
                }
            }
        }

        /// <summary>
        /// CallerMemberName makes the public operation's name, not this helper's, reach the parser
        /// for its error reporting.
        /// </summary>
        private static Nornenia.API.ItemURI ParseItemUri(
            bool expectDocID,
            string uri,
            string expectSite = null,
            [System.Runtime.CompilerServices.CallerMemberName]
            string exceptionFunctionName = "")
        {
            return Nornenia.WCF.NorneniaWCF.ParseNorneniaItemUri(expectDocID, uri, expectSite, exceptionFunctionName);
        }

        /// <summary>
        /// Any constructor exception is logged and turned into null, so callers must test the
        /// result instead of catching.
        /// </summary>
        private Nornenia.API.ItemURI TryCreateItemUri(string itemUri)
        {
            try
            {
                return new Nornenia.API.ItemURI(itemUri);
            }
            catch (Exception ex)
            {
                log.Exception(ex, string.Format("Error getting latest published file, itemUri:{0}", itemUri));
                return null;
            }
        }

        /// <summary>
        /// An unparseable URI yields null. A URI with an Eid has it cleared and a warning logged,
        /// so callers always get a folder-level URI.
        /// </summary>
        private Nornenia.API.ItemURI ParseItemUriWithoutEid(string itemUri)
        {
            var uri = TryCreateItemUri(itemUri);

            if (uri == null)
            {
                return null;
            }
            else if (uri.HasEid)
            {
                uri.Eid = null;
                log.Warn(string.Format("The Item-URI {0} has EID, only using short url {1}", itemUri, uri));
            }

            return uri;
        }

        /// <summary>
        /// Unlike TryCreateItemUri, a parse failure here becomes an Internal_Error fault carrying
        /// the exception message and the calling member's name.
        /// </summary>
        private API.ItemURI CreateCommonItemUri(string itemUri, [System.Runtime.CompilerServices.CallerMemberName] string exceptionFunctionName = "")
        {
            try
            {
                return new API.ItemURI(itemUri);
            }
            catch (Exception ex)
            {
                log.Exception(ex, string.Format("Error parsing ItemUri, {0}", itemUri.ToStringEx()));
                throw cyroRelFault.CreateFaultExMessage(cyroRelStatus.Internal_Error, string.Format("Error parsing ItemUri, {0}", itemUri.ToStringEx()), ex.Message, exceptionFunctionName);
            }
        }

        private HierarchySiteType GetValidHierarchySiteType(API.ItemURI itemUriFull, [System.Runtime.CompilerServices.CallerMemberName] string exceptionFunctionName = "")
        {
            HierarchySiteType t = norneniaWcf.GetSiteTypeById(itemUriFull.HierarchyID);
            // Only Primary, Secondary and TransferZone hierarchies are accepted; any other site
            // type becomes an Unify_http_not_supported fault naming the short URL.
            if (t != HierarchySiteType.Primary && t != HierarchySiteType.Secondary && t != HierarchySiteType.TransferZone)
            {
                throw cyroRelFault.CreateFault(cyroRelStatus.Unify_http_not_supported, string.Format(TextResource.Error_Hierarchies_NoIllegal, itemUriFull.ShortUrl), exceptionFunctionName);
            }
            return t;
        }

        private ElementFormat GetElementFormatForFolder(int elementTypeId, int folderId)
        {
            try
            {
                // The hierarchy is loaded only to get the tenant id that the element format lookup
                // needs.
                var folder = HierarchyModule.HierarchyModule.GetServices().GetHierarchy(elementTypeId);
                int tenantId = folder.tenantId;
                return elementFormatManager.GetElementFormatForFolderId(elementTypeId, folderId, tenantId);
            }
            catch (cyroRelException ex)
            {
                // cyroRelException keeps its own status through CreateFault; every other exception
                // becomes a Hierarchy_General fault with its message.
                log.Exception(ex);
                throw ex.CreateFault();
            }
            catch (Exception ex)
            {
                log.Exception(ex);
                throw cyroRelFault.CreateFault(cyroRelStatus.Hierarchy_General, TextResource.Error_Hierarchies_Exception, ex.Message);
            }
        }

        private UserInfo GetCurrentUserInfo()
        {
            try
            {
                var user = norneniaWcf.CurrentNorneniaUser;
                // The user's id is part of the string passed with the call, so each user gets a
                // separate entry.
                return CallNorneniaWcf<UserInfo>("__UnifyWcf:GetUserInfo:" + user.Id.Value, (w) => { return w.UserInfo(user); });
            }
            catch (Exception ex)
            {
                log.Exception(ex);
                throw cyroRelFault.CreateFault(cyroRelStatus.Portal_DocDesk_General, ex.Message, "in UserModule session");
            }
        }
        #endregion

        #region IUnifyItemStatus

        public void ItemStatus_Update(string itemUri)
        {
            // The URI is built directly, so a malformed itemUri surfaces as the constructor's
            // exception and not as a fault.
            Nornenia.API.ItemURI item = new Nornenia.API.ItemURI(itemUri);

            RefreshItemStatus(item);
        }

        private void RefreshItemStatus(Nornenia.API.ItemURI item)
        {
            string shortUrl = item.ShortUrl;
            // Status starts at None and is rebuilt from current data, so a flag whose condition no
            // longer holds is dropped when saved. For example two share links and one reminder
            // give Shared | Reminders.
            ItemStatuses status = ItemStatuses.None;
            List<ElementLink> shareLinks = new List<ElementLink>();
            int remindersCount = 0;

            // The connection is shared by every read and the final write; null is passed for the
            // transaction, so each call runs on its own.
            using (var conn = configuration.DbConnection)
            {
                shareLinks = dataAccess.GetShareLinks(conn, null, shortUrl);
                remindersCount = DataAccess.GetRemindersCount(conn, null, null, null, null, null, null, shortUrl, false);
                bool isSubscribed = workplace.server.docdeskmodule.DocDeskModule.Instance.ExistsAnySubscription(item.ShortUrl, conn, null);
                
                if (isSubscribed) { status |= ItemStatuses.IsSubscibed; }
                if (shareLinks.Count > 0) { status |= ItemStatuses.Shared; }
                if (remindersCount > 0) { status |= ItemStatuses.Reminders; }
                // Notes are read through norneniaWcf, not through this connection.
                if (norneniaWcf.ItemGetNotes(item) != null) { status |= ItemStatuses.Notes; }

                // Link, alias and metadata flags apply only to documents; folders are saved with
                // the shared flags alone.
                if (item.HasEid)
                {
                    var links = norneniaWcf.ItemLink_GetLinksFromSource(shortUrl, null, null);
                    // A null link list and an empty one both leave HasLinks and HasAliases unset.
                    if (links != null)
                    {
                        if (links.Count > 0)
                        {
                            if (links.Any(i => i.LinkType == Common.ItemLinkType.Reference))
                            {
                                status |= ItemStatuses.HasLinks;
                            }
                            if (links.Any(i => i.LinkType == Common.ItemLinkType.Alias))
                            {
                                status |= ItemStatuses.HasAliases;
                            }
                        }
                    }

                    // check metadata files
                    if (Nornenia.WCF.NorneniaWCF.GetNorneniaArchiveForServer().HasExtension(item.Eid, Archive.ExtensionType.NorneniaPart))
                    {
                        status |= ItemStatuses.HasMetadata;
                    }
                    // Save State
                    var isset = HierarchyModule.HierarchyModule.Instance.ItemStatus_Set(conn, null, item.HierarchyID, item.Eid.DocID, status);
                }
                else
                {
                    // Folders are keyed by their first primary key converted to an int, where
                    // documents use Eid.DocID.
                    HierarchyModule.HierarchyModule.Instance.ItemStatus_Set(conn, null, item.HierarchyID, Convert.ToInt32(item.FirstPrimaryKeyAsString), status);
                }
            }
        }

        private void SetItemStatuses(string itemUri, Common.ItemStatuses itemStatus, bool isVisible)
        {
            // The raw string is resolved to its original item URI before the overload resolves it
            // again and writes the status.
            var uri = new API.ItemUriUtil(itemUri).OriginalItemURI("ItemUri");
            SetItemStatuses(uri, itemStatus, isVisible);
        }

        private void SetItemStatuses(API.ItemURI itemUri, Common.ItemStatuses itemStatus, bool isVisible)
        {
            // Reassigning itemUri means the status write below targets the resolved original item
            // and not the URI passed in.
            var originalItem = itemUri = new API.ItemUriUtil(itemUri).OriginalItemURI("ItemUri");
            // Items in a hierarchy listed in SiteItems are left untouched and no connection is
            // opened.
            if (SiteItems.Any(i => i.HierarchyId == originalItem.HierarchyID))
            {
                return;
            }
            using (var conn = configuration.DbConnection)
            {
                // Commit is reached only when SetItemStatusIfAllowed returns normally; if it
                // throws, the transaction is only disposed before the exception propagates.
                var transaction = conn.BeginTransaction();
                try
                {
                    SetItemStatusIfAllowed(conn, transaction, itemUri, itemStatus, isVisible);
                    transaction.Commit();
                }
                finally
                {
                    transaction?.Dispose();
                }
            }
        }

        #endregion
    }
}
