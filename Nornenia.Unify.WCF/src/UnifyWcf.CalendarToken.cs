/*
 * Part of the UnifyWcf service that resolves a relative path to an item URI and builds the tree
 * items leading down to it, along with the document when the URI names one. It also parses item
 * URIs, fetches a folder's filtered items, and turns database rows into tree items whose deleted,
 * subscribed and offline flags are replaced from a per-user status lookup that is loaded once and
 * reused. Helper types hold an encrypted calendar token with short JSON names, full-text search
 * hits and full-text search state. Parse failures and row failures are logged, not thrown, and
 * give null or a skipped row.
 */
using System;
using System.Collections.Generic;

using Newtonsoft.Json;
using log4net;

using inPoint.Web.Secure;

using Nornenia.API;
using Nornenia.API.Result;
using Nornenia.Archive;
using Nornenia.DB; using static Nornenia.DB.DBAccess;
using Nornenia.WCF;

using Nornenia.Unify.Common;
using Nornenia.Unify.CommonItemURI;

namespace Nornenia.Unify.WCF
{
    public partial class UnifyWcf : IUnifyWcf, IUnifyFeed
    {
        #region Public methods

        public Tuple<List<TreeItem>, HierarchyDocument> GetTreeItemsDownToItemWithDocument(string path)
        {
            log.MyInfo();
            log.Debug(() => $"{nameof(path)}={path ?? "null"}");

            // Backslashes become forward slashes before the root prefix is added, so a path like
            // a\b resolves the same as a/b.
            var folderPath = PathStringToFolderRootUri + path.Replace('\\', '/');
            var itemURI = norneniaWcf.WebDavResolveFullPathToUri(folderPath);
            var treeItems = GetTreeItemsDownToItem(itemURI);
            HierarchyDocument currentDoc = null;
            // A document is loaded only when the resolved URI contains "id=d"; for any other URI
            // the second tuple item stays null.
            if (itemURI.Contains("id=d"))
                currentDoc = GetDocumentInternal(itemURI, false, null, null);
            var result = new Tuple<List<TreeItem>, HierarchyDocument>(treeItems, currentDoc);

            log.MyInfo();
            log.Debug(() => $"{nameof(result)}={result.Item1.Count}");
            return result;
        }
        [Obsolete("Temporary copy from inPoint.Core.API.Calendar.CalendarToken")]
        internal class CalendarToken
        {
            DateTime? fromDate = null;
            [JsonProperty("fr")]
            public DateTime? FromDate
            {
                get { return fromDate; }
                // Each assigned date passes through ToUTC with DateTimeKind.Local before it is
                // stored, so the getter returns the converted value, not the one that was set.
                set { fromDate = value.ToUTC(DateTimeKind.Local); }
            }

            DateTime? toDate = null;
            [JsonProperty("to")]
            public DateTime? ToDate
            {
                get { return toDate; }
                set { toDate = value.ToUTC(DateTimeKind.Local); }
            }

            [JsonProperty("ui")]
            public int UserId { get; set; }

            [JsonProperty("l")]
            public string CultureName
            {
                get { return Culture.Name; }
                set { Culture = new System.Globalization.CultureInfo(value); }
            }

            /// <summary>
            /// Starts as the invariant culture, so a token without "l" keeps that culture.
            /// </summary>
            System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.InvariantCulture;
            public System.Globalization.CultureInfo Culture
            {
                get { return culture; }
                set { culture = value; }
            }

            [JsonProperty("ri")]
            public bool RemindersInclude { get; set; }

            [JsonProperty("si")]
            public bool SharesInclude { get; set; }

            [JsonProperty("sfi")]
            public int SearchFormId { get; set; }

            [JsonProperty("sfn")]
            public string SearchResultStartCommonName { get; set; }

            [JsonProperty("sfl")]
            public bool SearchLoadItems { get; set; }

            public string ToEncryptedString(string key)
            {
                // The Crypto instance is discarded; the constructor call with the key is made
                // before the static Encrypt call, and FromEncryptedString keeps the same order
                // before Decrypt.
                _ = new Crypto(key);
                return Crypto.Encrypt(JsonConvert.SerializeObject(this));
            }

            public static CalendarToken FromEncryptedString(string tokenStr, string key)
            {
                _ = new Crypto(key);
                return JsonConvert.DeserializeObject<CalendarToken>(Crypto.Decrypt(tokenStr));
            }
        }
        protected class FulltextItem
        {
            public string Name;
            public ElementType ItemType;
            public string ItemUri;
            public string Breadcrumb;
            public int CreatedById;
            public string CreatedByName;
            public DateTime CreatedDate;
            public int ModifiedById;
            public string ModifiedByName;
            public DateTime ModifiedDate;
            /// <summary>
            /// Counts as new when creation and last change are less than 15 seconds apart either
            /// way: 10:00:00 and 10:00:14 give 14 seconds and true, while 10:00:15 gives 15 and
            /// false.
            /// </summary>
            public bool IsNew => Math.Abs((CreatedDate - ModifiedDate).TotalSeconds) < 15;
        }
        private class FulltextSearchState
        {
            public int UserId { get; internal set; }
            public int TenantId { get; internal set; }
            public List<int> Groups { get; internal set; }
        }
        /// <summary>
        /// Calls ItemURI and OriginalItemURI inside the try so an exception from either is logged
        /// here and the caller gets null instead of a util.
        /// </summary>
        ItemUriUtil CreateItemUriUtil(string rawUri, Func<string> errorMessage)
        {
            try
            {
                var util = new ItemUriUtil(rawUri);

                var itemUri = util.ItemURI();
                var originalUri = util.OriginalItemURI();

                return util;
            }
            catch (Exception ex)
            {
                // The message delegate runs only on failure, so callers pay for building the text
                // only when it is logged.
                log.Exception(ex, errorMessage());

                return null;
            }
        }
        (ItemURI, ItemURI) ParseItemUris(string rawUri, Func<string> errorMessage)
        {
            try
            {
                var util = new ItemUriUtil(rawUri);

                var itemUri = util.ItemURI();
                var originalUri = util.OriginalItemURI();

                return (itemUri, originalUri);
            }
            catch (Exception ex)
            {
                log.Exception(ex, errorMessage());

                // On any parse failure, both parts of the tuple come back as their default values.
                return default;
            }
        }
        FolderResult GetFolderResult(ItemURI itemUri)
        {
            var settingsPair = GetSettingsPair((string)itemUri);
            var searchOptions = SearchOptions.CreateSimpleSearchOptions(1, settingsPair.Item1, settingsPair.Item2);
            var result = norneniaWcf.GetFilteredFolderItems((string)itemUri, searchParams, searchOptions);

            // Both a null result and a result without FolderItems come back as null, so callers
            // need only one check.
            return result?.FolderItems != null ? result : null;
        }
        /// <summary>
        /// The status map is passed by ref so it is loaded at most once and reused by later calls
        /// for the same caller.
        /// </summary>
        void AddTreeItem(ItemRow row, ItemUriUtil util, List<TreeItem> treeItems, List<int> ids, ref Dictionary<string, ItemStatuses> mapUri2ItemStatus)
        {
            var user = norneniaWcf.CurrentNorneniaUser;
            var isShare = util.OriginalItemURI().IsShare;

            try
            {
                var treeItem = ElementManager.CreateTreeItemFromNameValues(row.Properties);

                // The row's URI is relocated under the util's item URI, so the stored URI follows
                // that item rather than the raw row.
                treeItem.ItemURI = (string)LinkUtil.RelocateChilds(util.ItemURI(), new ItemURI(row.TextUri));

                if (treeItem.ItemStatus.HasFlag(ItemStatuses.IsDeleted) || treeItem.ItemStatus.HasFlag(ItemStatuses.IsSubscribed) || treeItem.ItemStatus.HasFlag(ItemStatuses.IsOffline))
                {
                    if (mapUri2ItemStatus == null)
                    {
                        using var conn = configuration.DbConnection;
                        mapUri2ItemStatus = GetItemStatusesByUrl(conn, null, util.OriginalItemURI(), user.Id.Value);
                    }
                    // The three flags are cleared first, then only those found in the map are set
                    // again; an item missing from the map ends with none of them.
                    treeItem.ItemStatus &= ~(ItemStatuses.IsDeleted | ItemStatuses.IsSubscribed | ItemStatuses.IsOffline);

                    // For a share, the share part is removed from the URI so the key matches the
                    // map, which was loaded from the original URI.
                    var uriStr = isShare ? CommonHelper.ItemUriRemoveShare(treeItem.ItemURI) : treeItem.ItemURI;
                    if (mapUri2ItemStatus.TryGetValue(uriStr, out var itemStatuses))
                    {
                        treeItem.ItemStatus |= itemStatuses;
                    }
                }
                // Items and their IDs are added together and only after the steps above succeed,
                // so both lists stay the same length.
                treeItems.Add(treeItem);
                ids.Add(treeItem.ID);
            }
            catch (Exception ex)
            {
                // A failing row is logged and skipped, and the remaining rows are still processed.
                var itemUri = util.ItemURI();
                log.Exception(ex, $"{nameof(ItemRow)} with ItemUri '{(itemUri != null ? (string)itemUri : "<null>")}'");
            }
        }

        #endregion
    }
}
