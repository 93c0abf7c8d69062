/*
 * Builds TreeItem objects for navigation views: a single item, a folder, the recycle bin,
 * favorites, shares, the entries of a site type, and the chain of items from the top level down to
 * a requested item. GetTreeItemWithLinks does the core work, and most list methods call it once
 * per entry. Those list methods drop entries that come back null or throw, so the lists they
 * return can be shorter than their sources. Every method works through the shared norneniaWcf
 * service object, and the site-level methods also read the SiteItems collection.
 * GetFolderItemsBySiteTypeWithLinks dispatches to the other list methods and sorts whatever they
 * return.
 */
using inPoint.Utils;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Nornenia.API;
using Nornenia.API.Result;
using Nornenia.Archive;
using Nornenia.DB; using static Nornenia.DB.DBAccess;
using Nornenia.Notification;
using Nornenia.Security;
using Nornenia.Unify.Common;
using Nornenia.WCF;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Activation;
using workplace.server.docdeskmodule;

namespace Nornenia.Unify.WCF
{
    public partial class UnifyWcf : IUnifyWcf, IUnifyFeed
    {
        /// <summary>
        /// Fetches the item, builds a TreeItem from its properties, chooses the ItemURI to expose,
        /// counts children, re-evaluates access flags for the current user and marks links. Returns
        /// null on an empty result or on any exception raised after the fetch.
        /// </summary>
        public TreeItem GetTreeItemWithLinks(string itemUriOrLink)
        {
            // This call sits outside the try, so its exceptions reach the caller; the list methods
            // below each wrap their call in their own try/catch, which catches them.
            ItemResult itemRetVal = norneniaWcf.GetItem(itemUriOrLink);
            // A missing result, item or property set, or zero properties, yields null, which every
            // caller below treats as "skip this entry".
            if (itemRetVal == null || itemRetVal.Item == null || itemRetVal.Item.Properties == null || itemRetVal.Item.Properties.Count < 1)
            {
                log.Info(() => $"ItemResult is null or empty or missing properties for item({itemUriOrLink}, skipping it)!");
                return null;
            }

            try
            {
                TreeItem treeItem = ElementManager.CreateTreeItemFromNameValues(itemRetVal.Item.Properties);
                ItemURI itemUri = new ItemURI(itemRetVal.Item.TextUri);
                ItemURI itemUriRequested = new ItemURI(itemUriOrLink);
                // When the fetched text URI equals the item the requested URI points to, the
                // requested string is kept as-is, so the tree keeps the path the client asked for.
                if (itemUri == itemUriRequested.GetLinkedItemUri())
                {
                    //text item je ranije bio u hijerarhiji (sa linkom) i to je element koji je trazen
                    treeItem.ItemURI = itemUriOrLink;
                }
                else
                {
                    //text item nije u pravoj hijerarhiji (u pitanju je link)
                    log.Warn($"Text item({itemUriOrLink}) doesn't have correct (link) hierarchy. Linked item uri: {itemRetVal.Item.TextUri}");
                    // Otherwise a link URI is built from the requested URI and the actual text URI
                    // with ResourceType.Unknown, and its Link() form becomes the item's identity.
                    treeItem.ItemURI = Nornenia.API.LinkUtil.CreateIfNeeded(new ItemURI(itemUriOrLink), new ItemURI(itemRetVal.Item.TextUri), (UInt16)ResourceType.Unknown).Link();
                    log.Warn($"treeItem.ItemURI changed to: {treeItem.ItemURI}");
                }

                using (var dbc = wpcommon.ConfigurationFileManager.NorneniaDbConnection)
                {
                    // The child count comes from the database, using the element ID from the
                    // properties and the hierarchy id from the fetch result.
                    treeItem.NumberOfChildren = dataAccess.GetElementChildCount(dbc, null, treeItem.ID, itemRetVal.HierarchyId);
                    ItemURI iu = new ItemURI(itemRetVal.Item.TextUri);
                    NorneniaUser user = norneniaWcf.CurrentNorneniaUser;
                    // A text item with no hierarchy children still counts as having one child when
                    // a resource link targets it. This lets the node be expanded. FirstOrDefault
                    // adds at most one, so zero children plus two qualifying links gives
                    // NumberOfChildren = 1.
                    if (treeItem.NumberOfChildren == 0)
                    {
                        var itemLinkDataAccess = new HierarchyModule.ItemLinks.ItemLinkDataAccess();
                        // Links whose Source equals treeItem.ItemURI are excluded, so ItemURI must
                        // already be assigned above; moving this before that assignment would
                        // compare against the value taken from the properties.
                        var itemLink = itemLinkDataAccess.FindForTarget(user.TenantId, iu.ShortItemUrl, iu.TextEid, dbc, null, ItemLinkType.Resource).FirstOrDefault(x => x.Source != treeItem.ItemURI);
                        if (itemLink != null)
                        {
                            treeItem.NumberOfChildren++;
                        }
                    }

                    // If any of the three access flags is set, all three are cleared and replaced
                    // by whatever GetItemStatus reports for the current user on the text URI.
                    // Other flags survive, e.g. NoRights|X becomes X plus the recomputed status.
                    if (treeItem.ItemStatus.HasFlag(ItemStatuses.NoRights) ||
                        treeItem.ItemStatus.HasFlag(ItemStatuses.NoAccess) ||
                        treeItem.ItemStatus.HasFlag(ItemStatuses.IPAccess))
                    {
                        treeItem.ItemStatus &= ~ItemStatuses.NoRights; //turn off NoRights
                        treeItem.ItemStatus &= ~ItemStatuses.NoAccess; //turn off NoAccess
                        treeItem.ItemStatus &= ~ItemStatuses.IPAccess; //turn off IPAccess
                        treeItem.ItemStatus |= GetItemStatus(dbc, null, iu, user.Id.Value);
                    }

                    // The Link flag is added only when the requested string differs from the text
                    // URI and the last hierarchy level of the requested URI is a link.
                    if (!string.Equals(itemUriOrLink, itemRetVal.Item.TextUri))
                    {
                        ItemURI requestedUri = new ItemURI(itemUriOrLink);
                        if (requestedUri.Hierarchy.Level.IsLink)
                        {
                            //u pitanju je link
                            treeItem.ItemStatus |= ItemStatuses.Link;
                        }
                    }

                    return treeItem;
                }
            }
            catch (Exception ex)
            {
                // Any failure after the fetch is logged and turned into null, so one bad item does
                // not abort callers that build lists.
                log.Exception(ex, $"Exception in GetTreeItemWithLinks({itemUriOrLink.ToStringEx()})");
                return null;
            }
        }

        /// <summary>
        /// Differs from GetTreeItemWithLinks: it parses URIs through ParseItemUris, always sets a
        /// link-form ItemURI, uses configuration.DbConnection, adds no link-based child count,
        /// never sets the Link flag, and re-evaluates access against the requested URI instead of
        /// the text URI.
        /// </summary>
        public TreeItem GetFolderItemWithLinks(string itemUriOrLink)
        {
            //Ova funkcija je slicna GetTreeItemWithLinks, samo sto se ne radi o 'text' elementu, vec o folder elementu
            ItemResult itemRetVal = norneniaWcf.GetItem(itemUriOrLink);
            if (itemRetVal == null || itemRetVal.Item == null || itemRetVal.Item.Properties == null || itemRetVal.Item.Properties.Count < 1)
            {
                log.Info(() => $"ItemResult is null or empty or missing properties for item({itemUriOrLink}, skipping it)!");
                return null;
            }

            // A null first element of the parsed pair ends processing with null; the lambda
            // supplies the message for that case.
            var uris = ParseItemUris(itemUriOrLink, () => $"Item is deleted, skipping it({itemUriOrLink})");
            var itemUri = uris.Item1;
            var itemUriRequested = uris.Item2;
            if (itemUri == null)
            {
                return null;
            }

            try
            {
                TreeItem treeItem = ElementManager.CreateTreeItemFromNameValues(itemRetVal.Item.Properties);
                // The parsed itemUri is the base here, and the result always goes through
                // CreateIfNeeded, with no equality check as in GetTreeItemWithLinks.
                treeItem.ItemURI = Nornenia.API.LinkUtil.CreateIfNeeded(itemUri, new ItemURI(itemRetVal.Item.TextUri), (UInt16)ResourceType.Unknown).Link();

                using (var dbc = configuration.DbConnection)
                {
                    treeItem.NumberOfChildren = dataAccess.GetElementChildCount(dbc, null, treeItem.ID, itemRetVal.HierarchyId);
                    if (treeItem.ItemStatus.HasFlag(ItemStatuses.NoRights) ||
                        treeItem.ItemStatus.HasFlag(ItemStatuses.NoAccess) ||
                        treeItem.ItemStatus.HasFlag(ItemStatuses.IPAccess))
                    {
                        treeItem.ItemStatus &= ~ItemStatuses.NoRights; //turn off NoRights
                        treeItem.ItemStatus &= ~ItemStatuses.NoAccess; //turn off NoAccess
                        treeItem.ItemStatus &= ~ItemStatuses.IPAccess; //turn off IPAccess
                        // The status is recomputed for the requested URI (Item2), so a folder
                        // reached through a link is judged on the link path.
                        treeItem.ItemStatus |= GetItemStatus(dbc, null, itemUriRequested, norneniaWcf.CurrentNorneniaUser.Id.Value);
                    }
                }

                return treeItem;
            }
            catch (Exception ex)
            {
                log.Exception(ex, $"Exception in GetFolderItemWithLinks({itemUriOrLink ?? "null"})");
                return null;
            }
        }
        /// <summary>
        /// Turns each recycle bin entry that has an Eid and a non-empty ItemUri into a tree item.
        /// Entries that resolve to null or throw are skipped. The order is kept as
        /// RecycleBinListAll returns it, with no sorting here.
        /// </summary>
        public List<TreeItem> GetRecycleBinItems()
        {
            log.MyInfo("GetRecycleBinItems", "start");
            List<RecycleBinEntry> recycleBinItems = norneniaWcf.RecycleBinListAll();
            log.Debug(() => $"GetRecycleBinItems( (from norneniaWcf.RecycleBinListAll) found total {recycleBinItems.Count} items)");
            List<TreeItem> treeItems = new List<TreeItem>();
            foreach (RecycleBinEntry item in recycleBinItems)
            {
                //Posto svi elementi iz recycle bin-a se nalaze u resource strukturi i u njoj imaju svoj element Eid ne bi trebali da se nadju 'prazni' itemi (itemi bez Eid)
                if (item.Eid != null)
                {
                    if (!string.IsNullOrEmpty(item.ItemUri))
                    {
                        try
                        {
                            // The try/catch also covers exceptions from the fetch inside
                            // GetTreeItemWithLinks, which that method lets through.
                            var t = GetTreeItemWithLinks(item.ItemUri);
                            if (t != null)
                            {
                                treeItems.Add(t);
                            }
                        }
                        catch (Exception ex)
                        {
                            log.Exception(ex, $"Exception in getting tree item({item.ItemUri}), skipping item!");
                        }

                    }
                }
            }

            log.MyInfo("GetRecycleBinItems", "end");
            log.Debug(() => $"GetRecycleBinItems() found total {treeItems.Count} items)");
            return treeItems;
        }

        /// <summary>
        /// Resolves every favorite link with a non-empty Url into a full tree item, skips null
        /// results and failures, and returns the list sorted ascending by WebDavName with the
        /// default string comparer.
        /// </summary>
        public List<TreeItem> GetFavoriteItemsWithLinks()
        {
            log.Info(() => $"GetFavoriteItemsWithLinks()");
            //Posto je potrebno vratiti ceo item kada se zove SL GetFavoriteItems, bilo je potrebno napisati citavu ovu funkciju (sve uraditi vruscno) umesto da se koristi postojeca iz GetFavoriteItems
            List<TreeItem> feedItems = new List<TreeItem>();
            // Where is lazy, so the filter runs while the foreach enumerates the links that
            // UserGetElementLinks returned.
            var favItems = norneniaWcf.UserGetElementLinks().Where(el => !string.IsNullOrEmpty(el.Url));
            foreach (var item in favItems)
            {
                try
                {
                    var t = GetTreeItemWithLinks(item.Url);
                    if (t != null)
                    {
                        feedItems.Add(t);
                    }
                }
                catch (Exception ex)
                {
                    log.Exception(ex, $"Exception in getting tree item({item.Url}), skipping item!");
                }
            }

            //sortiranje items: po WebDavName ascending
            return feedItems.OrderBy(item => item.WebDavName).ToList();
        }
        /// <summary>
        /// Lists the shares under the shared hierarchy site. It queries that site's folder rows
        /// with simple search options, skips expired and deleted rows, resolves each remaining
        /// row's item, and renames it with the row's node column value. A missing site or an empty
        /// query result gives an empty list, not null.
        /// </summary>
        public List<TreeItem> GetSharedTreeItemsWithLinks()
        {
            log.MyInfo("GetSharedTreeItemsWithLinks", "start");
            List<TreeItem> lstShares = new List<TreeItem>();
            //Posto sad Shares tab prestavlja informacije o svim shared svim korisnika na trenutnom sajtu (suprotno originalnom dizajnu), funkcija je izmenjena, sad se izvrsava upit i za 'globalne' share-ove.
            SiteItem sharesSiteItem = SiteItems.FirstOrDefault(x => x.Id == SharedHierarchyElementItem.SharedHierarchyElementId);
            if (sharesSiteItem == null)
            {
                log.Error("Missing share site!");
                return lstShares;
            }

            FolderResult result = norneniaWcf.GetFilteredFolderItems(sharesSiteItem.ItemUri, searchParams, SearchOptions.CreateSimpleSearchOptions(1, null, null));
            if (result == null || result.FolderItems == null)
            {
                log.Info($"Site item(SharedHierarchyElement) is empty, skipping retrieval of shared items!");
                return lstShares;
            }

            foreach (ItemRow it in result.FolderItems)
            {
                // Rows without properties are skipped before any property is read.
                if (it == null || it.Properties == null || it.Properties.Count <= 0) { continue; }
                // Starts as an empty string so the log messages below can still format it when the
                // row fails early.
                string sharedItemUri = string.Empty;
                try
                {
                    // A row whose expiration is earlier than the local DateTime.Now is skipped; a
                    // failure reading the expiration or the item URI is logged and only that row
                    // is skipped.
                    if (ElementManager.GetExpiration(it.Properties) < DateTime.Now) { continue; } //check if element has expired
                    sharedItemUri = ElementManager.GetItemUri(it.Properties);
                }
                catch (Exception ex)
                {
                    log.Exception(ex, "");
                    continue;
                }

                try
                {
                    //if IsDeleted == 0 - exclude shares which are deleted
                    if (ElementManager.GetValueRequired<int>(it.Properties, SharedHierarchyElementItem.IsDeletedPropertyNameId) == 0)
                    {
                        TreeItem share = GetTreeItemWithLinks(sharedItemUri);
                        if (share != null)
                        {
                            // The display name is replaced by the row's node column value, so the
                            // share shows its own name rather than the target item's name.
                            share.WebDavName = ElementManager.GetValueRequired<string>(it.Properties, it.NodeColumnName);
                            lstShares.Add(share);
                        }
                        else
                        {
                            log.Debug(() => $"GetTreeItemWithLinks({sharedItemUri.ToStringEx()}) returned null!");
                        }
                    }
                    else
                    {
                        log.Debug(() => $"ForeverShare({sharedItemUri.ToStringEx()}) is deleted, skipping it!");
                    }
                }
                catch (Exception ex1)
                {
                    log.Exception(ex1, $"Exception in GetTreeItemWithLinks(({sharedItemUri.ToStringEx()}). Skip adding item. Continue...");
                }
            }

            log.MyInfo("GetSharedTreeItemsWithLinks", "end");
            log.Debug(() => $"GetSharedTreeItemsWithLinks() found total {lstShares.Count} items)");
            return lstShares;
        }
        /// <summary>
        /// Dispatches on the site type. Workplace first adds the special folders the user may
        /// Search. Workplace, MyResources and AllResources then all add the folder items of every
        /// site item without an SpsColName, so the site list does not differ between these three.
        /// Shared and RecycleBin delegate to their methods, and any other type logs an error and
        /// yields an empty list.
        /// </summary>
        public List<TreeItem> GetFolderItemsBySiteTypeWithLinks(HierarchySiteType siteType)
        {
            log.MyInfo("GetFolderItemsBySiteTypeWithLinks", "start");
            log.Debug(() => $"GetFolderItemsBySiteTypeWithLinks({siteType})");
            List<TreeItem> siteItems = new List<TreeItem>();
            switch (siteType)
            {
                case HierarchySiteType.Workplace:
                case HierarchySiteType.MyResources:
                case HierarchySiteType.AllResources:
                    if (siteType == HierarchySiteType.Workplace)
                    {
                        //pick special site folder first
                        foreach (SiteItem spsItem in SiteItems.Where(x => x.SpsColName == typeof(SpecialFolder).Name)) //take all site types which are 'special'
                        {
                            SiteItem si = spsItem; //posto je u foreach-u gore se ne sme promenljivu tipa si koristiti u closure-u ispod
                            // Special folders are built directly from the site item, with no
                            // fetch, so they carry no child count or status flags, and only those
                            // the user may Search are shown.
                            if (norneniaWcf.IsItemOperationAllowed(null, FolderRights.Search, si.ItemUri, null))
                            {
                                var treeItem = new TreeItem
                                {
                                    WebDavName = si.WebDavName,
                                    ID = si.HierarchyId,
                                    ElementType = ElementType.SPECIALFOLDER,
                                    ItemURI = si.ItemUri,
                                };
                                siteItems.Add(treeItem);
                            }
                        }
                    }

                    //folderTypes: workplace, root(library), sites
                    foreach (SiteItem si in SiteItems.Where(si => si.SpsColName == null))
                    {
                        // A failure for one site is logged, and the remaining sites are still
                        // processed.
                        try
                        {
                            siteItems.AddRange(GetFolderItemsWithLinks(si.ItemUri));
                        }
                        catch (Exception ex)
                        {
                            log.Exception(ex, $"Exception in  getting document items for the item({si.ToStringEx()}), skipping it!");
                        }
                    }

                    break;
                // Replaces the list entirely; Shared adds no site folders.
                case HierarchySiteType.Shared:
                    //Share site ima specijalan tretman
                    siteItems = GetSharedTreeItemsWithLinks();//ovo se sve nalazi u DB-u
                    break;
                case HierarchySiteType.RecycleBin:
                    siteItems = GetRecycleBinItems();
                    break;
                default:
                    log.Error(() => $"Site type is not handled(siteType: {siteType.ToStringEx()}");
                    break;
            }

            // The sort applies to every branch, so special folders do not stay first, and shares
            // and recycle bin items, which their own methods leave unsorted, end up ordered by
            // WebDavName too.
            siteItems = siteItems.OrderBy(item => item.WebDavName).ToList();
            log.MyInfo("GetFolderItemsBySiteTypeWithLinks", "end");
            log.Debug(() => $"GetFolderItemsBySiteTypeWithLinks({siteType}) returned total {siteItems.Count} items");
            return siteItems;
        }

        /// <summary>
        /// Returns the tree items for each level of the requested URI, from level 1 to the full
        /// depth. An unparsable URI gives an empty list.
        /// </summary>
        public List<TreeItem> GetTreeItemsDownToItem(string itemUriOrLink)
        {
            log.MyInfo("GetTreeItemsDownToItem", "start");
            //Ovde je poenta da se vrati putanja svih TreeItem-a od root site-a do prosledenog treeItem-a
            //zato se uzimaju svi items-i do onog koji je prosle kao argument, i vracaju se treeItem-i od prvog,
            //primer: za putanju: resource://T.4.4.3/1/2/3/4/5/6.2 se vraca resource://T.4.4.3/1/2/3/4/5/6.2, resource://T.4.4.3/1, resource://T.4.4.3/1/2, resource://T.4.3/1/2/3, ... resource://T.4.4.3/1/2/3/4/5/6.2
            log.Debug(() => $"GetTreeItemsDownToItem({itemUriOrLink.ToStringEx()})");
            List<TreeItem> treeItems = new List<TreeItem>();
            ItemURI requestedItemUri;
            try
            {
                requestedItemUri = new ItemURI(itemUriOrLink);
            }
            catch (Exception ex)
            {
                log.Exception(ex, "Exception in creating ItemUri from " + itemUriOrLink.ToStringEx() + ", skipping it!");
                return treeItems;
            }

            // The index runs from 1 up to and including GetLevelCount, so a URI with 3 levels
            // makes up to 3 calls.
            for (int currentItemIndex = 1; currentItemIndex <= requestedItemUri.GetLevelCount(); ++currentItemIndex)
            {
                var currentItem = GetTreeItemWithLinks(requestedItemUri.GetUri(currentItemIndex));
                // Break rather than continue: when level 2 resolves to null or is deleted, only
                // the level 1 item is returned, even if deeper levels exist.
                if (currentItem == null || currentItem.Deleted) break;
                treeItems.Add(currentItem);
            }

            log.MyInfo("GetTreeItemsDownToItem", "end");
            log.Debug(() => $"GetTreeItemsDownToItem() found total {treeItems.Count} items)");
            return treeItems;
        }
    }
}
