/*
 * Builds hierarchy data for the service: the children of a folder, a single element, the tenant's
 * site areas and the versions of a document. Child and element reads share one path. Items are
 * fetched through norneniaWcf and turned into elements by ElementManager. ResolveUserNames then
 * fills in creator and modifier names, and the open-state flags are swapped for per-user statuses
 * read from the database. Child counts come from the database last, in one batch query for child
 * lists. A failing row is logged and skipped, and a failing call returns an empty list or null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Messages;
using Nornenia.API;
using Nornenia.API.Result;
using Nornenia.DB; using static Nornenia.DB.DBAccess;
using Nornenia.Unify.Common;
using Ex = Nornenia.Unify.Common.Extensions;

namespace Nornenia.Unify.WCF
{
    public partial class UnifyWcf : IUnifyWcf, IUnifyFeed
    {
        #region Hierarchy
        /// <summary>
        /// Because the Obsolete attribute passes true, any reference to this method fails to
        /// compile. The body mirrors GetHierarchyElementChildsWithLinks but keeps each child's raw
        /// URI and ignores the SharedOpen flag.
        /// </summary>
        [Obsolete("Replaced with GetHierarchyElementChildsWithLinks(). Will be removed after 2020.4!", true)]
        public List<HierarchyElement> GetHierarchyElementChilds(string itemUri)
        {
            var resultContainer = new List<HierarchyElement>();

            // The two values from GetSettingsPair for this URI become the last two arguments of
            // the simple search options.
            var settings = GetSettingsPair(itemUri);
            var folderItems = norneniaWcf.GetFilteredFolderItems(itemUri, searchParams, SearchOptions.CreateSimpleSearchOptions(1, settings.Item1, settings.Item2));

            // A null response, a null list and a list with no items all count as an empty folder,
            // logged at info level and not as an error.
            if (folderItems == null || folderItems.FolderItems == null || folderItems.FolderItems.Count < 1)
            {
                Ex.Info(log, () => $"'{itemUri}' folder is empty!");
                return resultContainer;
            }

            // The URI is parsed only after the folder fetch; if parsing throws, the error is
            // logged and an empty list is returned.
            ItemURI itemUriAsObject;
            try
            {
                itemUriAsObject = new ItemURI(itemUri);
            }
            catch (Exception exc)
            {
                Ex.Exception(log, exc, string.Format(StringResources.GetString(30377), StringResources.GetString(30685), itemUri ?? StringResources.GetString(30443)));
                return resultContainer;
            }

            // For share URIs, each child's URI is passed through ItemUriRemoveShare before the
            // per-user status lookup.
            var isShareLink = itemUriAsObject.IsShare;

            var contextElementIds = new List<int>();
            var userData = FieldLabels;

            // Filled lazily on the first child that carries an open flag, so the database is read
            // at most once per call and not at all when no child is open.
            Dictionary<string, ItemStatuses> extraFlags = null;

            foreach (var itemRow in folderItems.FolderItems)
            {
                try
                {
                    // A row that throws here is logged and skipped while the loop goes on; its Id
                    // never reaches contextElementIds, so it gets no child count.
                    var newItem = ElementManager.CreateElementFromNameValues(itemRow.Properties);
                    newItem.ItemUri = itemRow.TextUri;

                    newItem = ResolveUserNames(newItem, userData);

                    // SiteType is derived from the URI only when the item properties left it None.
                    if (newItem.SiteType == HierarchySiteType.None)
                        newItem.SiteType = GetHierarchySiteType(newItem.ItemUri);

                    if (newItem.ItemStatus.HasFlag(ItemStatuses.HolderOpen) || newItem.ItemStatus.HasFlag(ItemStatuses.PageOpen))
                    {
                        if (extraFlags == null)
                        {
                            using (NorneniaDBConnection norneniaDbConnection = wpcommon.ConfigurationFileManager.NorneniaDbConnection)
                                extraFlags = GetItemStatusesByUrl(norneniaDbConnection, null, itemUriAsObject, norneniaWcf.CurrentNorneniaUser.Id.Value);
                        }

                        // The open flags from the item properties are cleared and replaced by the
                        // entry in the per-user map. For example, HolderOpen|X becomes X and then
                        // takes the map value; with no map entry, the item ends with no open flag.
                        newItem.ItemStatus &= ~(ItemStatuses.HolderOpen | ItemStatuses.PageOpen);
                        var itemUriString = isShareLink ? CommonHelper.ItemUriRemoveShare(newItem.ItemUri) : newItem.ItemUri;
                        if (extraFlags.TryGetValue(itemUriString, out var extraFlag))
                            newItem.ItemStatus |= extraFlag;
                    }

                    resultContainer.Add(newItem);
                    contextElementIds.Add(newItem.Id);
                }
                catch (Exception exc)
                {
                    Ex.Exception(log, exc, string.Format(StringResources.GetString(30736), itemUri ?? StringResources.GetString(30443)));
                }
            }

            // Skips the child-count query when no row converted.
            if (resultContainer.Count == 0)
                return resultContainer;

            var dictionaryOfChildrenCount = new Dictionary<string, int>();
            // One query returns counts for all collected ids within the folder's HierarchyId,
            // replacing the empty dictionary.
            using (NorneniaDBConnection norneniaDbConnection = configuration.DbConnection)
                dictionaryOfChildrenCount = dataAccess.GetElementChildCount(norneniaDbConnection, null, contextElementIds.ToArray(), folderItems.HierarchyId);

            foreach (var element in resultContainer)
            {
                var temp = new ItemURI(element.ItemUri);
                // The key is formatted from a resource string with each element's own HierarchyID
                // and Id; elements without an entry keep the NumberOfChildren they were created
                // with.
                if (dictionaryOfChildrenCount.TryGetValue(string.Format(StringResources.GetString(13192), temp.HierarchyID, element.Id), out var count))
                    element.NumberOfChildren = count;
            }

            return resultContainer;
        }

        public List<HierarchyElement> GetHierarchyElementChildsWithLinks(string itemUriOrLink)
        {
            // ParseItemUris runs before the null check and gets a lazy description for its
            // logging; a null input then returns an empty list.
            var (parentUri, linkUri) = ParseItemUris(itemUriOrLink, () => $"{nameof(GetHierarchyElementChildsWithLinks)}: {itemUriOrLink}");
            if (itemUriOrLink == null)
                return new List<HierarchyElement>();

            // The link URI drives the settings, the folder query and the status lookup, while
            // parentUri drives link building and the share check.
            var settings = GetSettingsPair((string)linkUri);
            var folderItems = norneniaWcf.GetFilteredFolderItems((string)linkUri, searchParams, SearchOptions.CreateSimpleSearchOptions(1, settings.Item1, settings.Item2));

            if (folderItems == null || folderItems.FolderItems == null || folderItems.FolderItems.Count < 1)
            {
                Ex.Info(log, () => $"'{itemUriOrLink}' folder is empty!");
                return new List<HierarchyElement>();
            }

            var resultContainer = new List<HierarchyElement>();
            var contextElementIds = new List<int>();
            var isShareLink = parentUri.IsShare;
            var userData = FieldLabels;

            Dictionary<string, ItemStatuses> extraFlags = null;

            foreach (var itemRow in folderItems.FolderItems)
            {
                try
                {
                    var newItem = ElementManager.CreateElementFromNameValues(itemRow.Properties);
                    // Each child's URI is rebuilt against parentUri with LinkUtil.CreateIfNeeded,
                    // so returned URIs keep the parent's link context. SiteType below still uses
                    // the raw TextUri.
                    newItem.ItemUri = (string)LinkUtil.CreateIfNeeded(parentUri, new ItemURI(itemRow.TextUri), 0).Link();

                    newItem = ResolveUserNames(newItem, userData);

                    if (newItem.SiteType == HierarchySiteType.None)
                        newItem.SiteType = GetHierarchySiteType(itemRow.TextUri);

                    // SharedOpen counts as an open flag here and is cleared and replaced along
                    // with HolderOpen and PageOpen.
                    if (newItem.ItemStatus.HasFlag(ItemStatuses.HolderOpen) || newItem.ItemStatus.HasFlag(ItemStatuses.PageOpen) || newItem.ItemStatus.HasFlag(ItemStatuses.SharedOpen))
                    {
                        if (extraFlags == null)
                        {
                            using (NorneniaDBConnection norneniaDbConnection = wpcommon.ConfigurationFileManager.NorneniaDbConnection)
                                extraFlags = GetItemStatusesByUrl(norneniaDbConnection, null, linkUri, norneniaWcf.CurrentNorneniaUser.Id.Value);
                        }

                        newItem.ItemStatus &= ~(ItemStatuses.HolderOpen | ItemStatuses.PageOpen | ItemStatuses.SharedOpen);
                        var itemUriString = isShareLink ? CommonHelper.ItemUriRemoveShare(newItem.ItemUri) : newItem.ItemUri;
                        if (extraFlags.TryGetValue(itemUriString, out var extraFlag))
                            newItem.ItemStatus |= extraFlag;
                    }

                    resultContainer.Add(newItem);
                    contextElementIds.Add(newItem.Id);
                }
                catch (Exception exc)
                {
                    Ex.Exception(log, exc, string.Format(StringResources.GetString(30736), itemUriOrLink ?? StringResources.GetString(30443)));
                }
            }

            if (resultContainer.Count == 0)
                return resultContainer;

            var dictionaryOfChildrenCount = new Dictionary<string, int>();
            // Batch child counts as in the obsolete variant, keyed by each element's HierarchyID
            // and Id.
            using (NorneniaDBConnection norneniaDbConnection = configuration.DbConnection)
                dictionaryOfChildrenCount = dataAccess.GetElementChildCount(norneniaDbConnection, null, contextElementIds.ToArray(), folderItems.HierarchyId);

            foreach (var element in resultContainer)
            {
                var temp = new ItemURI(element.ItemUri);
                if (dictionaryOfChildrenCount.TryGetValue(string.Format(StringResources.GetString(13192), temp.HierarchyID, element.Id), out var count))
                    element.NumberOfChildren = count;
            }

            return resultContainer;
        }

        public HierarchyElement GetHierarchyElement(string itemUriOrLink)
        {
            // The item is read through baseUri and its status through linkUri. The returned
            // ItemUri is the input string unchanged.
            var (baseUri, linkUri) = ParseItemUris(itemUriOrLink, () => $"{nameof(GetHierarchyElement)}: {itemUriOrLink}");
            if (itemUriOrLink == null)
                return null;

            var itemResult = norneniaWcf.GetItem((string)baseUri);
            // A missing item and an item with no properties both return null after an info log.
            if (itemResult == null || itemResult.Item == null || itemResult.Item.Properties == null || itemResult.Item.Properties.Count < 1)
            {
                Ex.Info(log, () => $"{nameof(GetHierarchyElement)}: '{itemUriOrLink}' item does not exist!");
                return null;
            }
            try
            {
                var element = ElementManager.CreateElementFromNameValues(itemResult.Item.Properties);
                element.ItemUri = itemUriOrLink;

                // Passing null makes ResolveUserNames load FieldLabels itself.
                element = ResolveUserNames(element, null);

                element.SiteType = GetHierarchySiteType(itemResult.Item.TextUri);
                // The child count and the per-user status are read on one connection inside one
                // transaction; the status lookup runs only when an open flag is set.
                using (NorneniaDBConnection norneniaDbConnection = configuration.DbConnection)
                {
                    using (var dbTransaction = norneniaDbConnection.BeginTransaction())
                    {
                        element.NumberOfChildren = dataAccess.GetElementChildCount(norneniaDbConnection, dbTransaction, element.Id, itemResult.HierarchyId);

                        if (element.ItemStatus.HasFlag(ItemStatuses.HolderOpen) || element.ItemStatus.HasFlag(ItemStatuses.PageOpen) || element.ItemStatus.HasFlag(ItemStatuses.SharedOpen))
                        {
                            element.ItemStatus &= ~(ItemStatuses.HolderOpen | ItemStatuses.PageOpen | ItemStatuses.SharedOpen);
                            element.ItemStatus |= GetItemStatus(norneniaDbConnection, dbTransaction, linkUri, norneniaWcf.CurrentNorneniaUser.Id.Value);
                        }
                    }
                }
                // A share base URI overrides the SiteType that was derived from the item's
                // TextUri.
                if (baseUri.IsShare)
                {
                    element.SiteType = HierarchySiteType.Share;
                }
                return element;
            }
            catch (Exception exception)
            {
                Ex.Exception(log, exception, string.Format(StringResources.GetString(30878), Ex.ToStringEx(itemUriOrLink)));
                return null;
            }
        }

        /// <summary>
        /// None selects every typed site: hierarchies whose siteType is None are skipped and any
        /// other type passes. A specific value keeps only exact matches, so None returns all
        /// non-None sites and Share returns only Share.
        /// </summary>
        public List<SiteItem> ListHierarchyAreas(HierarchySiteType types)
        {
            var norneniaUser = norneniaWcf.CurrentNorneniaUser;
            var result = HierarchyModule.HierarchyModule.GetServices().GetTenantHierarchies(norneniaUser.TenantId);

            var sites = new List<SiteItem>();

            foreach (var item in result)
            {
                if (types == HierarchySiteType.None)
                {
                    if (item.siteType == HierarchySiteType.None)
                        continue;
                }
                else if (item.siteType != types)
                    continue;

                var shortRootUrl = new ItemURI(item.hierarchyID).ShortRootUrl;
                SiteItem site = new SiteItem(item.hierarchyName, shortRootUrl, item.siteType, item.hierarchyID);
                // Share hierarchies are reported as ShareUploadArea, after filtering has used
                // their stored siteType.
                if (item.hierarchyType == HierarchyCommon.HierarchyType.Share)
                {
                    site.SiteType = HierarchySiteType.ShareUploadArea;
                }
                sites.Add(site);
            }
            return sites;
        }

        public List<HierarchyDocument> GetDocumentVersions(string documentItemUriOrLink)
        {
            Ex.MyInfo(log, StringResources.GetString(28772), StringResources.GetString(30999));
            Ex.Debug(log, () => $"{nameof(GetDocumentVersions)}: {documentItemUriOrLink}");

            // Versions are queried by the original item URI, but each record's ItemUri is built
            // from the URI as passed, with its EidVersion set per version.
            ItemUriUtil itemUriUtil = new ItemUriUtil(documentItemUriOrLink);
            ItemURI itemUri = itemUriUtil.ItemURI(StringResources.GetString(30999));
            ItemURI originalItemUri = itemUriUtil.OriginalItemURI(StringResources.GetString(30999));
            List<HierarchyDocument> result = new List<HierarchyDocument>();

            var versions = norneniaWcf.DocumentVersions((string)originalItemUri, true);
            if (versions != null)
            {
                if (versions.Any())
                {
                    var userData = FieldLabels;
                    foreach (var version in versions)
                    {
                        // Versions that ElementManager cannot convert come back null and are left
                        // out.
                        var hierarchyRecord = ElementManager.CreateDocumentFromNorneniaDocument(version);
                        if (hierarchyRecord != null)
                        {
                            // The same ItemURI object is changed on every pass; the string cast
                            // captures the version that is set at that moment.
                            itemUri.EidVersion = version.Version;
                            hierarchyRecord.ItemUri = (string)itemUri;

                            hierarchyRecord = EnrichUserNames(hierarchyRecord, userData);

                            result.Add(hierarchyRecord);
                        }
                    }
                }
            }

            Ex.MyInfo(log, StringResources.GetString(28822), StringResources.GetString(30999));
            Ex.Debug(log, () => $"{nameof(GetDocumentVersions)}: {result.Count} versions");

            return result;
        }

        /// <summary>
        /// Names come first from the FieldLabels map, taking Item2 of the tuple, and otherwise from
        /// a per-user WCF call; ids of zero or below are skipped. For a creator, an unresolved id
        /// falls back to the existing name and then to the id text, so id 42 with no lookup and no
        /// name gives "42". An unresolved modifier keeps its current ModifiedName.
        /// </summary>
        private HierarchyElement ResolveUserNames(HierarchyElement element, Dictionary<int, Tuple<string, string, string>> userData = null)
        {
            if (userData == null)
                userData = FieldLabels;

            if (element.CreatorId > 0)
            {
                if (userData.TryGetValue(element.CreatorId, out var userInfoTuple))
                {
                    element.CreatorName = userInfoTuple.Item2;
                }
                else
                {
                    // The call is labelled with a resource string followed by the id; an empty
                    // DisplayName counts as no result.
                    var user = CallNorneniaWcf<UserInfo>(StringResources.GetString(20629) + element.CreatorId.ToString(), wcf => wcf.UserGetById(element.CreatorId));
                    if (user != null && !string.IsNullOrEmpty(user.DisplayName))
                        element.CreatorName = user.DisplayName;
                    else if (!string.IsNullOrEmpty(element.CreatorName))
                        element.CreatorName = element.CreatorName;
                    else
                        element.CreatorName = element.CreatorId.ToString() ?? "";
                }
            }

            if (element.ModifiedId > 0)
            {
                if (userData.TryGetValue(element.ModifiedId, out var cUserInfoTuple))
                {
                    element.ModifiedName = cUserInfoTuple.Item2;
                }
                else
                {
                    var user = CallNorneniaWcf<UserInfo>(StringResources.GetString(20629) + element.ModifiedId.ToString(), wcf => wcf.UserGetById(element.ModifiedId));
                    if (user != null && !string.IsNullOrEmpty(user.DisplayName))
                        element.ModifiedName = user.DisplayName;
                }
            }

            return element;
        }
        #endregion
    }
}
