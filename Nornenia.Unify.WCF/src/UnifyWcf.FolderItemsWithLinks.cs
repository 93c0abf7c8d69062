/*
 * Builds the child lists that a tree view shows under a node, and fills in each child's
 * NumberOfChildren. GetTreeItemChildsWithLinks merges items whose fulltext links target the node
 * (LoadLinkedTreeItems) with the node's own folder contents (LoadFolderTreeItems). Both run over
 * one database connection, and each writes a dictionary from hierarchy ID to item IDs. Those
 * dictionaries are merged and turned into child counts keyed "hierarchyId-primaryKey", then raised
 * by profile link sources and by fulltext links of linked profiles. GetFolderItemsWithLinks lists
 * a folder alone: mailbox rows for TrustedMain sites, or plain items with a link-exists query as a
 * fallback count.
 */
using inPoint.Common;
using Nornenia.API;
using Nornenia.API.Result;
using Nornenia.Archive;
using Nornenia.DB; using static Nornenia.DB.DBAccess;
using Nornenia.Unify.Common;
using Nornenia.WCF;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Security;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Description;
using System.ServiceModel.Web;
using inPoint.Utils;
using HierarchyModule.ItemLinks;
using wpcommon;

namespace Nornenia.Unify.WCF
{
    public partial class UnifyWcf : IUnifyWcf, IUnifyFeed
    {
        /// <summary>
        /// Returns an empty list when the URI cannot be resolved or when neither source yields an
        /// item. Otherwise linked items, sorted by name, come before folder items in their folder
        /// order.
        /// </summary>
        public List<TreeItem> GetTreeItemChildsWithLinks(string itemUriOrLink)
        {
            log.MyInfo(LogMessageCategory.BEGIN);
            log.Debug(() => $"itemUriOrLink: '{itemUriOrLink}'");
            ItemUriUtil itemUri = CreateItemUriUtil(itemUriOrLink, () => $"itemUriOrLink: '{itemUriOrLink}'");
            if (itemUri == null || itemUri.ItemURI() == null)
            {
                return new List<TreeItem>();
            }
            var itemLinkDataAccess = new ItemLinkDataAccess();
            var norneniaUser = norneniaWcf.CurrentNorneniaUser;
            // Each source fills its own lookup of hierarchy ID to item IDs. The first lookup is
            // later folded into the second, so the second ends up holding the IDs from both
            // sources.
            var numberOfChildLookupDict1 = new Dictionary<int, List<int>>();
            var numberOfChildLookupDict2 = new Dictionary<int, List<int>>();
            List<TreeItem> linkTreeItems1;
            List<TreeItem> linkTreeItems2;
            List<TreeItem> treeItems;
            using (var dbConnection = ConfigurationFileManager.NorneniaDbConnection)
            {
                linkTreeItems1 = LoadLinkedTreeItems(itemLinkDataAccess, norneniaUser, itemUri, dbConnection, numberOfChildLookupDict1);
                linkTreeItems2 = LoadFolderTreeItems(itemUri, numberOfChildLookupDict2);
                // The early return below also skips every count query when there is nothing to
                // show.
                treeItems = linkTreeItems1.Concat(linkTreeItems2).ToList();
                if (treeItems.Count == 0)
                {
                    return treeItems;
                }
                //merge numberOfChildLookupDict1 to numberOfChildLookupDict2
                foreach (var numberOfChildLookup1 in numberOfChildLookupDict1)
                {
                    int hierarchyTypeId = numberOfChildLookup1.Key;
                    List<int> numberOfChildIDs = numberOfChildLookup1.Value;
                    // When both sources share a hierarchy ID, the linked IDs are appended to the
                    // folder's list rather than replacing it.
                    if (numberOfChildLookupDict2.TryGetValue(hierarchyTypeId, out List<int> iDList))
                    {
                        iDList.AddRange(numberOfChildIDs);
                    }
                    else
                    {
                        numberOfChildLookupDict2.Add(hierarchyTypeId, numberOfChildIDs);
                    }
                }
                //get child count
                Dictionary<string, int> childLookup = new Dictionary<string, int>();
                foreach (var numberOfChildLookup in numberOfChildLookupDict2)
                {
                    int hierarchyTypeId = numberOfChildLookup.Key;
                    List<int> numberOfChildIDs = numberOfChildLookup.Value;
                    // One count query runs per hierarchy ID. If a key comes back from more than
                    // one query, its counts are added together rather than overwritten.
                    Dictionary<string, int> countLookup = dataAccess.GetElementChildCount(dbConnection, null, numberOfChildIDs.ToArray(), hierarchyTypeId);
                    foreach (var cLookup in countLookup)
                    {
                        if (childLookup.ContainsKey(cLookup.Key))
                        {
                            childLookup[cLookup.Key] += cLookup.Value;
                        }
                        else
                        {
                            childLookup.Add(cLookup.Key, cLookup.Value);
                        }
                    }
                }
                //Assign count to TreeItems
                foreach (TreeItem treeItem in treeItems)
                {
                    // The key is built from the original URI, so a linked item whose URI was
                    // relocated under this node still matches its own hierarchy and key, e.g.
                    // hierarchy 5 and key "42" give "5-42". Items with no entry keep their current
                    // NumberOfChildren.
                    var itemURI = new ItemUriUtil(treeItem.ItemURI).OriginalItemURI();
                    if (childLookup.TryGetValue($"{itemURI.HierarchyID}-{itemURI.FirstPrimaryKeyAsString}", out int count))
                    {
                        treeItem.NumberOfChildren = count;
                    }
                }

                //Add number of childs for TreeItems
                var profile = itemLinkDataAccess
                                    .FindForTargetChild(norneniaUser.TenantId, itemUri.OriginalItemURI().ShortItemUrl, itemUri.OriginalItemURI().TextEid, dbConnection, null, ItemLinkType.FulltextLink)
                                    .Where((x) => x.SourceItemUri.StartsWith("Profile")).ToList();

                // These are the Profile sources of fulltext links whose target child is this node,
                // matched to folder items by link ID. A deleted or unreadable source is checked
                // only while the item's count is still 0. After that, each further link adds 1
                // without a lookup.
                foreach (var rLink in profile)
                {
                    var treeItem = linkTreeItems2.FirstOrDefault((i) => i.ID == rLink.ID);
                    if (treeItem != null)
                    {
                        if (treeItem.NumberOfChildren == 0)
                        {
                            try
                            {
                                var xx = norneniaWcf.GetItem(rLink.SourceItemUri);
                                bool delete = ElementManager.CreateTreeItemFromNameValues(xx.Item.Properties).Deleted;
                                if (delete)
                                {
                                    continue;
                                }
                            }
                            catch
                            {
                                continue;
                            }
                        }
                        treeItem.NumberOfChildren++;
                    }
                }

                // Linked profiles that are not of type "FullTextLink" get one more child for every
                // fulltext link targeting the item they point to.
                var normalTreeItems1 = (from t in linkTreeItems1
                                        where t.ItemType != "FullTextLink"
                                        select new
                                        {
                                            item = t,
                                            itemURI = new ItemURI(t.ItemURI)
                                        }).Where((t) => t.itemURI.IsProfile);

                foreach (var t in normalTreeItems1)
                {
                    ItemURI linkedItemuri = t.itemURI.GetLinkedItemUri();
                    var fulltextLinks = itemLinkDataAccess.FindForTarget(norneniaUser.TenantId, linkedItemuri.ShortItemUrl, null, dbConnection, null, ItemLinkType.FulltextLink);
                    t.item.NumberOfChildren += fulltextLinks.Count();
                }
            }

            // This point is reached only when at least one item was found, since the empty case
            // returned inside the using block.
            log.MyInfo(LogMessageCategory.END);
            log.Debug(() => $"Returned {treeItems.Count} items: [{treeItems.Select((i) => $"'{i.ID}'").StringJoin()}]");
            return treeItems;
        }

        /// <summary>
        /// Collects the sources of fulltext links that target the node as tree items. Each source
        /// is loaded through GetItem, deleted sources are skipped, and each item's ID is recorded
        /// under its hierarchy for the later count query. A link whose source fails to load is
        /// logged and left out, so one bad link does not stop the rest. The result is sorted by
        /// name.
        /// </summary>
        private List<TreeItem> LoadLinkedTreeItems(ItemLinkDataAccess dataAccess, NorneniaUser user, ItemUriUtil itemUri, NorneniaDBConnection dbConnection, Dictionary<int, List<int>> numberOfChildLookupDict1)
        {
            List<TreeItem> linkTreeItems = new List<TreeItem>();
            List<ItemLink> itemlinks = dataAccess.FindForTarget(user.TenantId, itemUri.OriginalItemURI().ShortItemUrl, itemUri.OriginalItemURI().TextEid, dbConnection, null, ItemLinkType.FulltextLink);

            // Only links whose LinkType is FulltextLink are kept from the query result.
            foreach (ItemLink itemlink in itemlinks.Where(_ => _.LinkType == ItemLinkType.FulltextLink))
            {
                try
                {
                    var xx = norneniaWcf.GetItem(itemlink.Source.ShortItemUrl);
                    TreeItem treeItem = ElementManager.CreateTreeItemFromNameValues(xx.Item.Properties);
                    if (treeItem.Deleted)
                    {
                        continue;
                    }
                    // The shortcut is relocated under the requested node, so the item's URI
                    // differs from its original. Count matching later goes through OriginalItemURI
                    // for this reason.
                    treeItem.ItemURI = LinkUtil.RelocateShortcut(itemUri, itemlink);
                    // OR-ing keeps the item's existing status flags. Status is derived afterwards,
                    // so the older-style value also reflects the Linked flag.
                    treeItem.ItemStatus |= ItemStatuses.Linked;
                    treeItem.Status = ElementManager.GetOldStatusFormNewStatus(treeItem.ItemStatus);
                    linkTreeItems.Add(treeItem);

                    // An ID reached through several links is recorded only once per hierarchy.
                    if (numberOfChildLookupDict1.TryGetValue(xx.HierarchyId, out List<int> iDList))
                    {
                        if (!iDList.Contains(treeItem.ID))
                        {
                            iDList.Add(treeItem.ID);
                        }
                    }
                    else
                    {
                        numberOfChildLookupDict1.Add(xx.HierarchyId, new List<int> { treeItem.ID });
                    }
                }
                catch (Exception ex)
                {
                    log.Exception(ex, $"Exception occurred while obtaining linked items for Node {itemlink.Source.ShortItemUrl.ToStringEx()}");
                }
            }
            return linkTreeItems.OrderBy((t) => t.Name).ToList();
        }

        /// <summary>
        /// Turns the folder rows into tree items through AddTreeItem. A missing folder is treated
        /// as an empty one instead of failing.
        /// </summary>
        private List<TreeItem> LoadFolderTreeItems(ItemUriUtil itemUri, Dictionary<int, List<int>> numberOfChildLookupDict)
        {
            List<TreeItem> linkTreeItems = new List<TreeItem>();
            var folder = GetFolderResult(itemUri.OriginalItemURI());
            if (folder == null)
            {
                log.Debug("folder == null");
                folder = new FolderResult { FolderItems = new List<ItemRow>() };
            }
            var originalItemUri = itemUri.OriginalItemURI();
            bool isUserShare = originalItemUri.IsShare;
            // Passed by ref, starting as null, so whatever AddTreeItem stores there carries over
            // to later rows of the same folder.
            Dictionary<string, ItemStatuses> wopiLockedUsers = null;
            var sourceItemIDs = new List<int>();
            foreach (var itemRow in folder.FolderItems)
            {
                AddTreeItem(itemRow, itemUri, linkTreeItems, sourceItemIDs, ref wopiLockedUsers);
            }
            // Assigning by index replaces any existing entry for this hierarchy. ToList hands the
            // dictionary its own list.
            numberOfChildLookupDict[folder.HierarchyId] = sourceItemIDs.ToList();

            return linkTreeItems;
        }

        /// <summary>
        /// Lists a folder's direct items with child counts, without the linked items that
        /// GetTreeItemChildsWithLinks adds. Returns an empty list when the URI or its folder cannot
        /// be resolved.
        /// </summary>
        public List<TreeItem> GetFolderItemsWithLinks(string parentItemUriOrLink)
        {
            log.MyInfo(LogMessageCategory.BEGIN);
            log.Debug(() => $"parentItemUriOrLink: '{parentItemUriOrLink}'");
            ItemUriUtil itemUri = CreateItemUriUtil(parentItemUriOrLink, () => $"parentItemUriOrLink: '{parentItemUriOrLink}'");
            if (itemUri.ItemURI() == null)
            {
                return new List<TreeItem>();
            }
            var treeItems = new List<TreeItem>();
            List<int> sourceItemIDs = new List<int>();
            FolderResult originalFolder = GetFolderResult(itemUri.OriginalItemURI());
            if (originalFolder == null)
            {
                log.Info(() => $"originalFolder == null: '{parentItemUriOrLink}'");
                return new List<TreeItem> { };
            }

            // TrustedMain hierarchies are read as mailboxes, with their own factories and count
            // query.
            if (Extensions.GetSiteTypeById(norneniaWcf, itemUri.OriginalItemURI().HierarchyID) == HierarchySiteType.TrustedMain)
            {
                // A hierarchy with LevelCount 0 is the first level, where items are built and
                // counted differently from deeper levels.
                bool firstLevel = itemUri.OriginalItemURI().Hierarchy.LevelCount == 0;
                foreach (ItemRow item in originalFolder.FolderItems)
                {
                    try
                    {
                        ItemURI t = new ItemURI(item.TextUri);
                        TreeItem linkTreeItem;
                        if (firstLevel)
                        {
                            linkTreeItem = ElementManager.CreateMailBoxFirstLevelTreeItemFromNameValues(item.Properties);
                        }
                        else
                        {
                            linkTreeItem = ElementManager.CreateMailBoxTreeItemFromNameValues(item.Properties);
                        }
                        linkTreeItem.ItemURI = item.TextUri;
                        treeItems.Add(linkTreeItem);
                        // A row that fails to convert is logged and skipped, and its ID is not
                        // collected.
                        sourceItemIDs.Add(linkTreeItem.ID);
                    }
                    catch (Exception ex)
                    {
                        log.Exception(ex, $"Exception occurred while creating mailbox item from item: {parentItemUriOrLink ?? "null"}");
                    }
                }
                if (treeItems.Count == 0)
                {
                    return treeItems;
                }
                Dictionary<int, int> countLookup = new Dictionary<int, int>();
                using (var dbConnection = configuration.DbConnection)
                {
                    // Needs at least one Secure entry in SiteItems, because First throws when none
                    // matches.
                    countLookup = dataAccess.GetMailBoxChildCount(SiteItems.First((i) => i.Secure), dbConnection, sourceItemIDs.ToArray(), firstLevel);
                }

                // First-level counts are keyed by SiteId and deeper counts by item ID, matching
                // the firstLevel flag passed to the query.
                if (firstLevel)
                {
                    foreach (TreeItem child in treeItems)
                    {
                        if (countLookup.TryGetValue(child.SiteId, out int count))
                        {
                            child.NumberOfChildren = count;
                        }
                    }
                }
                else
                {
                    foreach (TreeItem child in treeItems)
                    {
                        if (countLookup.TryGetValue(child.ID, out int count))
                        {
                            child.NumberOfChildren = count;
                        }
                    }
                }
            }
            else
            {
                var itemLinkDataAccess = new ItemLinkDataAccess();
                var norneniaUser = norneniaWcf.CurrentNorneniaUser;
                Dictionary<string, ItemStatuses> wopiLockedUsers = null;
                // One link-exists command is prepared for the whole folder, and only its @uri
                // parameter changes per child.
                using (var dbConnection = configuration.DbConnection)
                using (var cmd = itemLinkDataAccess.GetExistsLinkForTargetCmd(norneniaUser.TenantId, null, ItemLinkType.FulltextLink, dbConnection))
                {
                    foreach (var child in originalFolder.FolderItems)
                    {
                        AddTreeItem(child, itemUri, treeItems, sourceItemIDs, ref wopiLockedUsers);
                    }
                    // Counts come back keyed "hierarchyId-primaryKey", the same form built from
                    // each child's URI below.
                    var countLookup = dataAccess.GetElementChildCount(dbConnection, null, sourceItemIDs.ToArray(), originalFolder.HierarchyId);

                    foreach (TreeItem child in treeItems)
                    {
                        var childItemUri = new ItemURI(child.ItemURI);
                        if (countLookup.TryGetValue(string.Format("{0}-{1}", childItemUri.HierarchyID, childItemUri.FirstPrimaryKeyAsString), out int count))
                        {
                            child.NumberOfChildren = count;
                        }
                        else
                        {
                            // With no counted children, a child that any fulltext link targets
                            // gets NumberOfChildren set to 1, however many such links exist.
                            cmd.SetParamValue("@uri", child.ItemURI);
                            object firstlink = cmd.ExecuteScalar();
                            if (firstlink != null)
                            {
                                child.NumberOfChildren = 1;
                            }
                        }
                    }
                }
            }
            // Reached by both branches unless the mailbox branch returned early with no items.
            log.MyInfo(LogMessageCategory.END);
            log.Debug(() => $"Returned {treeItems.Count} items: [{treeItems.Select((i) => $"'{i.ID}'").StringJoin()}]");
            return treeItems;
        }
    }
}
