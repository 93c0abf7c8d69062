/*
 * Gathers the current user's favorite links and shared items for the service and turns them into
 * client-facing documents, elements and tree items. Most methods first ask shareManager for the
 * share records of the current user, then resolve each record's item URI through norneniaWcf or
 * ElementManager and copy the share's name onto the result. Failures for a single item are mostly
 * logged and that item is skipped, so one broken share does not empty the whole list. norneniaWcf,
 * shareManager, log, configuration, dataAccess, SiteItems and searchParams come from other parts
 * of this partial class. The two methods marked obsolete with the error flag set cannot be called
 * from compiled code at all.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceModel.Activation;
using System.Web.Configuration;
using Messages;
using inPoint;
using log4net;
using Nornenia.API;
using Nornenia.API.Result;
using Nornenia.Archive;
using Nornenia.DB; using static Nornenia.DB.DBAccess;
using Nornenia.Unify.Common;
using Nornenia.WCF;
using wpcommon;

namespace Nornenia.Unify.WCF {
    public partial class UnifyWcf : IUnifyWcf, IUnifyFeed {

        /// <summary>
        /// Passing true to Obsolete turns any call to this method into a compile error, though it
        /// stays public on the class.
        /// </summary>
        [Obsolete("Replaced with GetFavoriteItemsWithLinks(). Will be removed after 2020.4!", true)]
        public List<TreeItem> GetFavoriteItems() {
            log.Info(() => "Method invoked");
            var treeItems = new List<TreeItem>();
            // Only links of type "Path" count as favorites, and a link whose URI reports
            // IsLinkItselve is skipped before any lookup.
            foreach (var elementLink in norneniaWcf.UserGetElementLinks().Where(_ => _.Type == "Path")) {
                if (new ItemURI(elementLink.Url).IsLinkItselve) continue;
                // Each lookup is guarded on its own, so a favorite that throws is logged and the
                // remaining links are still returned.
                try {
                    var treeItem = GetTreeItem(elementLink.Url);
                    if (treeItem != null) treeItems.Add(treeItem);
                }
                catch (Exception ex) {
                    log.Exception(ex, string.Format(TextResources.FavoriteItemThrowsException, elementLink.Url));
                }
            }
            // Sorting happens once, after collection, by the tree item's label rather than by the
            // link URL.
            treeItems = treeItems.OrderBy(ti => ti.Label).ToList();
            return treeItems;
        }

        public List<string> GetFavoriteItemUris() {
            // Returns raw URLs of "Path" links in default string order, without resolving them,
            // skipping self-links or removing duplicates.
            return norneniaWcf.UserGetElementLinks().Where(_ => _.Type == "Path").OrderBy(_ => _.Url).Select(_ => _.Url).ToList();
        }

        public List<DocumentWithShareInfo> GetSharedDocuments() {
            log.MyInfo(TextResources.StartCall, TextResources.MethodInvoked);
            var documentsWithShareInfo = new List<DocumentWithShareInfo>();

            var currentNorneniaUser = norneniaWcf.CurrentNorneniaUser;
            // The share records are built for the current user's id and reused by both loops
            // below.
            var shareInfos = shareManager.CreateDocumentShares(this, currentNorneniaUser.Id.Value);
            foreach (var shareInfo in shareInfos) {
                var shareItemURI = new ItemURI(shareInfo.ItemUri);
                // RemoveShare works on a local copy, so the breadcrumb comes from the underlying
                // item, while shareInfo.ItemUri keeps its share form for the retrieval below.
                shareItemURI.RemoveShare();
                // A failing breadcrumb is only logged; the share keeps whatever Breadcrumb it had
                // and is still processed by the next loop.
                try {
                    shareInfo.Breadcrumb = GetBreadcrumb(shareItemURI.ShortUrl);
                }
                catch (Exception ex) {
                    log.Exception(ex, "");
                }
            }

            // Second pass over the same list, so every DocumentWithShareInfo already carries the
            // breadcrumb set above.
            foreach (var documentShareInfo in shareInfos) {
                try {
                    // A null document from the conversion is read as missing permission for the
                    // current user, so it is logged as a warning and skipped.
                    var hierarchyDocument = ElementManager.CreateDocumentFromNorneniaDocument(norneniaWcf.DocumentRetrieve(documentShareInfo.ItemUri, "", true), null);
                    if (hierarchyDocument == null) {
                        log.Warn(TextResources.ChekItemPermission + documentShareInfo.ItemUri.ToStringEx() + TextResources.WarnForCurrentUser);
                        continue;
                    }

                    // The share's URI and shared name replace the document's own, so the client
                    // addresses the document through the share.
                    hierarchyDocument.ItemUri = documentShareInfo.ItemUri;
                    hierarchyDocument.WebDavName = documentShareInfo.SharedName;
                    // If any of the three lock flags is set, all three are cleared and replaced by
                    // the status computed for the current user; for example CheckedOutOther plus
                    // other flags keeps the other flags and ORs in the fresh value. With none set,
                    // no database connection is opened.
                    if (hierarchyDocument.ItemStatus.HasFlag(ItemStatuses.CheckedOut) || hierarchyDocument.ItemStatus.HasFlag(ItemStatuses.CheckedOutOther) || hierarchyDocument.ItemStatus.HasFlag(ItemStatuses.RecordLock)) {
                        hierarchyDocument.ItemStatus &= ~(ItemStatuses.CheckedOut | ItemStatuses.CheckedOutOther | ItemStatuses.RecordLock);
                        using (var norneniaDBConnection = ConfigurationFileManager.NorneniaDbConnection) {
                            hierarchyDocument.ItemStatus |= GetItemStatus(norneniaDBConnection, null, new ItemURI(hierarchyDocument.ItemUri), currentNorneniaUser.Id.Value);
                        }
                    }

                    documentsWithShareInfo.Add(new DocumentWithShareInfo {
                        Document = hierarchyDocument,
                        ShareInfo = documentShareInfo
                    });
                }
                catch (Exception ex) {
                    // Any exception for this share, including from the status query, drops only
                    // this document from the result.
                    log.Exception(ex, TextResources.DocumentThrowsException + documentShareInfo.ToStringEx() + TextResources.DocumentThrowsException2);
                    continue;
                }
            }
            log.MyInfo(TextResources.EndCall, TextResources.MethodInvoked);
            log.Debug(() => documentsWithShareInfo.ToStringEx());
            return documentsWithShareInfo;
        }

        public List<HierarchyElement> GetSharedHierarchyElements() {
            log.MyInfo(TextResources.StartCall, TextResources.MethodInvoked);
            var hierarchyElements = new List<HierarchyElement>();
            // Unlike GetSharedElements, this variant sets no breadcrumb and does not recompute
            // lock status; an exception from GetElement is not caught here and ends the whole
            // call.
            var shareInfos = shareManager.CreateElementShares(this, norneniaWcf.CurrentNorneniaUser.Id.Value);
            foreach (var shareInfo in shareInfos) {
                var hierarchyElement = GetElement(shareInfo.ItemUri);
                // Elements that GetElement returns as null are dropped without a log entry.
                if (hierarchyElement != null) {
                    hierarchyElement.WebDavName = shareInfo.SharedName;
                    hierarchyElements.Add(hierarchyElement);
                }
            }
            log.MyInfo(TextResources.EndCall, TextResources.MethodInvoked);
            log.Debug(() => hierarchyElements.ToStringEx());
            return hierarchyElements;
        }

        public List<HierarchyDocument> GetSharedHierarchyDocuments() {
            log.MyInfo(TextResources.StartCall, TextResources.MethodInvoked);
            var hierarchyDocuments = new List<HierarchyDocument>();
            var shareInfos = shareManager.CreateDocumentShares(this, norneniaWcf.CurrentNorneniaUser.Id.Value);
            foreach (var shareInfo in shareInfos) {
                // Same shape as the element variant: null documents are dropped silently and
                // exceptions are not caught per item.
                var hierarchyDocument = GetDocument(shareInfo.ItemUri, false);
                if (hierarchyDocument != null) {
                    hierarchyDocument.WebDavName = shareInfo.SharedName;
                    hierarchyDocuments.Add(hierarchyDocument);
                }
            }
            log.MyInfo(TextResources.EndCall, TextResources.MethodInvoked);
            log.Debug(() => hierarchyDocuments.ToStringEx());
            return hierarchyDocuments;
        }

        [Obsolete("Replaced with GetSharedTreeItemsWithLinks(). Will be removed after 2020.4!", true)]
        public List<TreeItem> GetSharedTreeItems() {
            log.MyInfo(TextResources.StartCall, TextResources.MethodInvoked);
            var hierarchyTreeItems = new List<TreeItem>();
            // The share-link folder is found among SiteItems by site type; without it the method
            // logs an error and returns an empty list.
            var folderItem = SiteItems.FirstOrDefault(_ => _.SiteType == HierarchySiteType.ShareLinks);
            if (folderItem == null) {
                log.Error(TextResources.ShareLinkFolderNotExisting);
                return hierarchyTreeItems;
            }
            // A null result or null item collection is treated as "no share links" and also yields
            // an empty list.
            var folderResult = norneniaWcf.GetFilteredFolderItems(folderItem.ItemUri, searchParams, SearchOptions.CreateSimpleSearchOptions(1));
            if (folderResult == null || folderResult.FolderItems == null) {
                log.Info(TextResources.NoShareLinkExisting);
                return hierarchyTreeItems;
            }
            foreach (var itemRow in folderResult.FolderItems) {
                // Rows that are null or have no properties are skipped without logging.
                if (itemRow != null && itemRow.Properties != null) {
                    if (itemRow.Properties.Count > 0) {
                        var itemUri = string.Empty;
                        try {
                            // A link whose expiration lies before the local current time is
                            // skipped; if reading the expiration or the URI throws, the row is
                            // logged and skipped.
                            var expiration = ElementManager.GetExpiration(itemRow.Properties);
                            if (expiration < DateTime.Now)
                                continue;
                            itemUri = ElementManager.GetItemUri(itemRow.Properties);
                        }
                        catch (Exception ex) {
                            log.Exception(ex, "");
                            continue;
                        }
                        try {
                            var status = ElementManager.GetValueRequired<int>(itemRow.Properties, TextResources.ElementStatus);
                            // Only rows whose status property equals 0 produce a tree item; any
                            // other value is only logged at debug level.
                            if (status == 0) {
                                var hierarchyTreeItem = GetTreeItem(itemUri);
                                if (hierarchyTreeItem != null) {
                                    // The WebDAV name comes from the property named by the row's
                                    // own NodeColumnName.
                                    hierarchyTreeItem.WebDavName = ElementManager.GetValueRequired<string>(itemRow.Properties, itemRow.NodeColumnName);
                                    hierarchyTreeItems.Add(hierarchyTreeItem);
                                }
                                else {
                                    log.Debug(() => TextResources.TreeItemDeleted + itemUri + TextResources.WarnForCurrentUser);
                                }
                            }
                            else {
                                log.Debug(() => TextResources.ElementOfLinkStatus + itemUri + TextResources.LinkStatusForDebug);
                            }
                        }
                        catch (Exception ex) {
                            log.Exception(ex, TextResources.TreeItem_ + itemUri.ToStringEx() + TextResources.DocumentThrowsException2);
                        }
                    }
                }
            }
            log.MyInfo(TextResources.EndCall, TextResources.MethodInvoked);
            log.Debug(() => hierarchyTreeItems.ToStringEx());
            return hierarchyTreeItems;
        }

        public List<ElementWithShareInfo> GetSharedElements() {
            log.MyInfo(TextResources.StartCall, TextResources.MethodInvoked);
            var elementWithShareInfos = new List<ElementWithShareInfo>();

            var currentNorneniaUser = norneniaWcf.CurrentNorneniaUser;
            // Same two-pass pattern as GetSharedDocuments: breadcrumbs first, then item
            // resolution.
            var shareInfos = shareManager.CreateElementShares(this, currentNorneniaUser.Id.Value);

            foreach (var shareInfo in shareInfos) {
                var shareItemURI = new ItemURI(shareInfo.ItemUri);
                shareItemURI.RemoveShare();
                try {
                    shareInfo.Breadcrumb = GetBreadcrumb(shareItemURI.ShortUrl);
                }
                catch (Exception ex) {
                    log.Exception(ex, "");
                }
            }

            foreach (var shareInfo in shareInfos) {
                try {
                    // A result with a null Item means the current user cannot see the item; a null
                    // result itself throws and is caught below.
                    var itemResult = norneniaWcf.GetItem(shareInfo.ItemUri);
                    if (itemResult.Item == null) {
                        log.Warn(TextResources.ChekItemPermission_ + shareInfo.ItemUri.ToStringEx() + TextResources.WarnForCurrentUser);
                        continue;
                    }
                    // The element is built from the item's name-value properties, then given the
                    // share URI and forced to the Element site type.
                    var hierarchyElement = ElementManager.CreateElementFromNameValues(itemResult.Item.Properties);
                    hierarchyElement.ItemUri = shareInfo.ItemUri;
                    hierarchyElement.SiteType = HierarchySiteType.Element;
                    // The hierarchy id parsed from the share URI is needed for the child count
                    // query.
                    var hierarchyId = (new API.ItemURI(shareInfo.ItemUri)).HierarchyID;

                    // One connection serves both the child count, which is always queried, and the
                    // lock-status refresh, which runs only when a lock flag is set.
                    using (var connection = configuration.DbConnection) {
                        hierarchyElement.NumberOfChildren = dataAccess.GetElementChildCount(connection, null, hierarchyElement.Id, hierarchyId);
                        if (hierarchyElement.ItemStatus.HasFlag(ItemStatuses.CheckedOut) || hierarchyElement.ItemStatus.HasFlag(ItemStatuses.CheckedOutOther) || hierarchyElement.ItemStatus.HasFlag(ItemStatuses.RecordLock)) {
                            hierarchyElement.ItemStatus &= ~(ItemStatuses.CheckedOut | ItemStatuses.CheckedOutOther | ItemStatuses.RecordLock);
                            hierarchyElement.ItemStatus |= GetItemStatus(connection, null, new ItemURI(hierarchyElement.ItemUri), currentNorneniaUser.Id.Value);
                        }
                    }

                    elementWithShareInfos.Add(new ElementWithShareInfo {
                        Element = hierarchyElement,
                        ShareInfo = shareInfo,
                    });
                }
                catch (Exception ex) {
                    log.Exception(ex, TextResources.ElementThrowsException + shareInfo.ToStringEx() + TextResources.DocumentThrowsException2);
                    continue;
                }
            }
            log.MyInfo(TextResources.EndCall, TextResources.MethodInvoked);
            log.Debug(() => elementWithShareInfos.ToStringEx());
            return elementWithShareInfos;
        }

        /// <summary>
        /// Returns element and document share records as one pair straight from shareManager,
        /// without resolving items, breadcrumbs or statuses.
        /// </summary>
        public Tuple<List<ElementShareInfo>, List<DocumentShareInfo>> GetShareInfos() {
            log.MyInfo(TextResources.MyStartCall, TextResources.MethodInvoked);
            var result = shareManager.GetShareInfos(this, norneniaWcf.CurrentNorneniaUser.Id.Value);
            log.MyInfo(TextResources.MyEndCall, TextResources.MethodInvoked);
            log.Debug(() => result.ToStringEx());
            return result;
        }
        /// <summary>
        /// Element-only counterpart of GetShareInfos, likewise returning the share records
        /// unresolved.
        /// </summary>
        public List<ElementShareInfo> GetShareInfosElements() {
            log.MyInfo(TextResources.MyStartCall, TextResources.MethodInvoked);
            var result = shareManager.GetShareInfosElements(this, norneniaWcf.CurrentNorneniaUser.Id.Value);
            log.MyInfo(TextResources.MyEndCall, TextResources.MethodInvoked);
            log.Debug(() => result.ToStringEx());
            return result;
        }
    }
}
