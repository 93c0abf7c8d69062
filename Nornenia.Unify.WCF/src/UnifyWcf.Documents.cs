/*
 * Loads hierarchy documents and elements by item URI and fills in readable names for their
 * creator, last modifier and checkout holder. The public getters call GetDocumentInternal or
 * GetElementInternal. These return null for deleted items unless asked not to, set ItemUri,
 * resolve user names, and rebuild the checkout, lock and read-only flags from the database for the
 * current user. Names are looked up first in a dictionary keyed by user id, which defaults to
 * FieldLabels. If that fails, ids go to a remote user call and modifier names go to the user
 * manager through MemoryCache. The batch and search methods read FieldLabels once and pass it to
 * every per-document call.
 */
using Nornenia.Unify.Common;
using Nornenia.WCF;
using log4net;
using Nornenia.Common;
using Nornenia.API;
using Nornenia.DB; using static Nornenia.DB.DBAccess;
using System.Data;
using Nornenia.Archive;
using System;
using System.Collections.Generic;
using System.Linq;
using Nornenia.Notification;
using Newtonsoft.Json;
using System.Runtime.Caching;
using inPoint.Common;
using inPoint.Web.Secure;
using inPoint.Jobs;
using Nornenia.Unify.Common.Search;
using wpcommon;

namespace Nornenia.Unify.WCF
{
    public partial class UnifyWcf : IUnifyWcf, IUnifyFeed
    {
        /// <summary>
        /// Changes the given document in place and returns the same instance. Ids of zero or less
        /// skip their lookup, and an empty ModifiedName skips the modifier step. In the dictionary,
        /// Item1 is compared with the modifier name and Item2 is written as the shown name.
        /// </summary>
        private HierarchyDocument EnrichUserNames(
                HierarchyDocument document,
                Dictionary<int, Tuple<string, string, string>> userDict = null
                )
        {
            // Callers that work in a loop pass the dictionary in, so FieldLabels is read only once
            // for the whole batch.
            if (userDict == null)
            {
                userDict = FieldLabels;
            }

            // Creator order: dictionary Item2, then the remote display name, then any existing
            // CreatorName, then the id as text. Example: CreatorId 42 is not in the dictionary,
            // the remote call returns null and CreatorName is empty, so CreatorName becomes "42".
            if (document.CreatorId > 0)
            {
                if (userDict.TryGetValue(document.CreatorId, out Tuple<string, string, string> userDetails))
                {
                    document.CreatorName = userDetails.Item2;
                }
                else
                {
                    // The string argument is built from the id, for example user-id-42 for id 42.
                    var api = CallNorneniaWcf<UserInfo>("user-id-" + document.CreatorId.ToString(), (wcfClient) =>
                    {
                        return wcfClient.UserGetById(document.CreatorId);
                    });
                    if (api != null
                        && !string.IsNullOrEmpty(api.DisplayName)
                        )
                    {
                        document.CreatorName = api.DisplayName;
                    }
                    else if (!string.IsNullOrEmpty(document.CreatorName))
                    {
                        document.CreatorName = document.CreatorName;
                    }
                    else
                    {
                        document.CreatorName = document.CreatorId.ToString() ?? "";
                    }
                }
            }

            // The modifier is matched by name, not by id. On a match, both name fields take Item2
            // and ModifiedId takes the dictionary key.
            if (!string.IsNullOrEmpty(document.ModifiedName))
            {
                // FirstOrDefault on a dictionary gives a default KeyValuePair with a null Value
                // when nothing matches, which is why Value is tested below.
                var dentry = userDict.FirstOrDefault(x => x.Value != null && x.Value.Item1 == document.ModifiedName);
                if (dentry.Value != null)
                {
                   document.LastModifiedName = dentry.Value.Item2;
                    document.ModifiedName = dentry.Value.Item2;
                    
                    document.ModifiedId = dentry.Key;
                }
                else
                {
                    MemoryCache memCache = System.Runtime.Caching.MemoryCache.Default;
                    // The cache key is the raw modifier name prefixed with a constant and the tenant
                    // id. A later lookup with the same name in the same tenant within
                    // MinutesToCacheUser minutes is answered from the cache instead of the user manager.
                    string cacheKey = NotifyConstants.MailExtension + norneniaWcf.CurrentNorneniaUser.TenantId + ":" + document.ModifiedName;
                    UserDetails pu = null;
                    // A cached UserDetails is reused; otherwise the user manager is asked by name
                    // within the current tenant.
                    if (memCache.Contains(cacheKey)) //item stored in cache, retrive and return it
                    {
                        pu = (UserDetails)memCache.Get(cacheKey);
                    }
                    else
                    { //item not in cache, retrieve it
                        pu = workplace.server.usermodule.Manager.FindUserDetailsByNameTenantId(document.ModifiedName, norneniaWcf.CurrentNorneniaUser.TenantId);
                    }
                    // For names with '@', the part before the first '@' is compared to Item1, then
                    // the full name is compared to Item2. For example, "x@y" is first tried as
                    // "x".
                    if (pu == null 
                        && document.ModifiedName.Contains('@'))
                    {
                        
                        var modifiednAme = document.ModifiedName.Substring(0, document.ModifiedName.IndexOf('@'));
                        dentry = userDict.FirstOrDefault(x => x.Value != null && x.Value.Item1 == modifiednAme);
                        if (dentry.Value == null)
                        {
                            dentry = userDict.FirstOrDefault(x => x.Value != null && x.Value.Item2 == document.ModifiedName);
                        }
                        if (dentry.Value != null)
                        {
                            // Only a dictionary match reaches this call; the details are then
                            // loaded by the matched key.
                            pu = workplace.server.usermodule.Manager.FindUserDetailsById(dentry.Key);
                        }
                    }
                    // Found details are cached for MinutesToCacheUser minutes. The names change
                    // only when DisplayName is non-empty, but ModifiedId is always set. If nothing
                    // is found, all modifier fields stay as they were.
                    if (pu != null)
                    {
                        CacheItemPolicy policy = new CacheItemPolicy()
                        {
                            AbsoluteExpiration = DateTime.Now.AddMinutes(NotifyConstants.MinutesToCacheUser)
                        };

                        memCache.Add(cacheKey, pu, policy);
                        if (!string.IsNullOrEmpty(pu.DisplayName))
                        {
                            document.LastModifiedName = pu.DisplayName;
                            document.ModifiedName = pu.DisplayName;
                        }
                        document.ModifiedId = pu.Id;
                    }

                }
            }
            // The checkout holder follows the same order as the creator, ending with the id as
            // text.
            if (document.CheckoutId > 0)
            {
                if (userDict.TryGetValue(document.CheckoutId, out Tuple<string, string, string> userDetails))
                {
                    document.CheckoutName = userDetails.Item2;
                }
                else
                {
                    var api = CallNorneniaWcf<UserInfo>("user-id-" + document.CheckoutId.ToString(), (wcfClient) =>
                    {
                        return wcfClient.UserGetById(document.CheckoutId);
                    });
                    if (api != null
                        && !string.IsNullOrEmpty(api.DisplayName)
                        )
                    {
                        document.CheckoutName = api.DisplayName;
                    }
                    else if (!(string.IsNullOrEmpty(document.CheckoutName)))
                    {
                        document.CheckoutName = document.CheckoutName;
                    }
                    else
                    {
                        document.CheckoutName = document.CheckoutId.ToString() ?? "";
                    }
                }
            }

            return document;
        }

        /// <summary>
        /// Reads an element, applies the same deleted filter and status rebuild as
        /// GetDocumentInternal, and resolves names through ResolveUserNames.
        /// </summary>
        private HierarchyElement GetElementInternal(string elementItemUri, bool returnDeleted = false, Dictionary<int, Tuple<string, string, string>> userDict = null)
        {
            Nornenia.Unify.Common.Extensions.MyInfo(log, LogEntryMarker, GetElementInternalName);
            Nornenia.Unify.Common.Extensions.Debug(log, () => $"Called with ElementItemUri '{elementItemUri}'");
            var elem = GetHierarchyElement(elementItemUri);
            if (elem != null)
            {
                // A deleted item is reported as null, just like a missing one, unless
                // returnDeleted is true.
                if (elem.Deleted && !returnDeleted)
                {
                    elem = null;
                }
                else
                {
                    elem.ItemUri = elementItemUri;
                    elem = ResolveUserNames(elem, userDict);

                    // When any of the three protection flags is set, all three are cleared and
                    // whatever GetItemStatus returns for the current user is OR'ed back in. Items
                    // with none of these flags skip the database call. The current user must have
                    // an Id value.
                    if (elem.ItemStatus.HasFlag(ItemStatuses.Checkout)
                        || elem.ItemStatus.HasFlag(ItemStatuses.Locked)
                        || elem.ItemStatus.HasFlag(ItemStatuses.ReadOnly)
                        )
                    {
                        elem.ItemStatus = elem.ItemStatus & ~ItemStatuses.Checkout & ~ItemStatuses.ReadOnly & ~ItemStatuses.Locked;
                        // The connection lives only for this status query and is disposed by the
                        // using block.
                        using (var db = ConfigurationFileManager.NorneniaDbConnection)
                        {
                            // After getting the item from DMS we must update Write-protection only here.
                            elem.ItemStatus = elem.ItemStatus | GetItemStatus(db, null, new Nornenia.API.ItemURI(elem.ItemUri), norneniaWcf.CurrentNorneniaUser.Id.Value);
                        }
                    }
                }
            }
            Nornenia.Unify.Common.Extensions.MyInfo(log, LogExitMarker, GetElementInternalName);
            Nornenia.Unify.Common.Extensions.Debug(log, () => $"Finished with: '{(elem == null ? " <null> " : JsonConvert.SerializeObject(elem))}'");
            return elem;
        }

        /// <summary>
        /// elementProps is handed to CreateDocumentFromNorneniaDocument; GetDocumentWithExtra reads
        /// it back after the call.
        /// </summary>
        private HierarchyDocument GetDocumentInternal(string documentItemUri, bool returnDeleted = false, Dictionary<int, Tuple<string, string, string>> userDict = null, Dictionary<string, object> elementProps = null)
        {
            Nornenia.Unify.Common.Extensions.MyInfo(log, LogEntryMarker, GetDocumentInternalName);
            Nornenia.Unify.Common.Extensions.Debug(log, () => $"Called with ElementItemUri '{documentItemUri}'");
            // If ExpandEidUri rewrites the URI, the expanded form is used for retrieval, for
            // doc.ItemUri and for the link check below.
            var itemUri = norneniaWcf.CreateItemUri(documentItemUri, false, false, GetDocumentInternalName);
            if (norneniaWcf.ExpandEidUri(ref itemUri))
            {
                documentItemUri = (string)itemUri;
            }
            NorneniaDocument pdoc = norneniaWcf.DocumentRetrieve(documentItemUri, string.Empty, true);
            var doc = ElementManager.CreateDocumentFromNorneniaDocument(pdoc, elementProps);

            if (doc != null)
            {
                if (doc.Deleted && !returnDeleted)
                {
                    doc = null;
                }
                else
                {
                    doc.ItemUri = documentItemUri;
                    // Names are resolved before the status rebuild. Neither step depends on the
                    // other.
                    doc = EnrichUserNames(doc, userDict);

                    if (doc.ItemStatus.HasFlag(ItemStatuses.Checkout)
                        || doc.ItemStatus.HasFlag(ItemStatuses.Locked)
                        || doc.ItemStatus.HasFlag(ItemStatuses.ReadOnly)
                        )
                    {
                        doc.ItemStatus = doc.ItemStatus & ~ItemStatuses.Checkout & ~ItemStatuses.ReadOnly & ~ItemStatuses.Locked;
                        using (var db = ConfigurationFileManager.NorneniaDbConnection)
                        {
                            // After getting the item from DMS we must update Write-protection only here.
                            doc.ItemStatus = doc.ItemStatus | GetItemStatus(db, null, new Nornenia.API.ItemURI(doc.ItemUri), norneniaWcf.CurrentNorneniaUser.Id.Value);
                        }
                    }
                    // Virtual is added after the protection flags are rebuilt, so the clearing
                    // step above cannot remove it.
                    var itemuri = new ItemURI(documentItemUri);
                    if (itemuri.IsLinkItselve)
                    {
                        doc.ItemStatus = doc.ItemStatus | ItemStatuses.Virtual;
                    }
                }
            }

            Nornenia.Unify.Common.Extensions.MyInfo(log, LogExitMarker, GetDocumentInternalName);
            Nornenia.Unify.Common.Extensions.Debug(log, () => $"Finished with: '{(doc == null ? " <null> " : JsonConvert.SerializeObject(doc))}'");
            return doc;
        }

        /// <summary>
        /// Uses the defaults: deleted elements come back as null and FieldLabels supplies the
        /// names.
        /// </summary>
        public HierarchyElement GetElement(string elementItemUri) => GetElementInternal(elementItemUri);

        public HierarchyDocument GetDocument(string documentItemUri, bool returnDeleted = false) => GetDocumentInternal(documentItemUri, returnDeleted);

        /// <summary>
        /// The dictionary starts empty and is filled during the document load. The caller gets it
        /// even when the document is null.
        /// </summary>
        public (HierarchyDocument doc, IDictionary<string, object> extra) GetDocumentWithExtra(string documentItemUri, bool returnDeleted = false)
        {
            var elementProps = new Dictionary<string, object>();
            return (
                    GetDocumentInternal(documentItemUri, returnDeleted, elementProps: elementProps),
                    elementProps
            );
        }

        /// <summary>
        /// Keeps the input order and drops null results, such as missing or deleted items. An
        /// exception while loading one document stops the whole call, unlike in the search methods
        /// below.
        /// </summary>
        public List<HierarchyDocument> GetMultipleDocuments(List<string> itemUris, bool returnDeleted = false)
        {
            Nornenia.Unify.Common.Extensions.MyInfo(log, LogEntryMarker, GetMultipleDocumentsName);
            Nornenia.Unify.Common.Extensions.Debug(log, () => $"called with itemUris='{(itemUris == null ? " <null> " : string.Join(", ", itemUris))}'");

            var returnList = new List<HierarchyDocument>();
            // Read once and shared by every document in the loop.
            var userList = FieldLabels;
            foreach (string itemUri in itemUris)
            {
                var doc = GetDocumentInternal(itemUri, returnDeleted, userList);
                if (doc != null)
                {
                    returnList.Add(doc);
                }
            }
            Nornenia.Unify.Common.Extensions.MyInfo(log, LogExitMarker, GetMultipleDocumentsName);
            Nornenia.Unify.Common.Extensions.Debug(log, () => $"Finished with: '{(returnList == null ? " <null> " : JsonConvert.SerializeObject(returnList))}'");
            return returnList;
        }

        /// <summary>
        /// Returns the result of the fulltext search als HierarchyDocumet's
        /// </summary>
        public List<HierarchyDocument> GetDocumentsBySearchUri(SearchURI searchUri)
        {
            // Runs a full-text search that starts at row 0 and returns at most DocResultRowCount
            // rows. Only Document items are loaded, and those with an empty WebDavName are left
            // out.
            var searchResult = DoFulltextSearch_2(new List<SearchParameter>(), 0, ConfigurationFileManager.DocResultRowCount, searchUri);
            var results = new List<HierarchyDocument>();
            var userList = FieldLabels;
            foreach (var item in searchResult.Items.Where(x => x.ItemType == NorneniaItemType.Document))
            {
                try
                {
                    var doc = GetDocumentInternal(item.ItemUri, false, userList);
                    if (doc != null && !string.IsNullOrEmpty(doc.WebDavName))
                    {
                        results.Add(doc);
                    }
                }
                catch (Exception ex)
                {
                    // A document that fails to load is logged and skipped, so one bad item does
                    // not stop the rest of the results.
                    Nornenia.Unify.Common.Extensions.MyError(log, DocumentLoadErrorText, ex, LogEntryMarker);
                }
            }
            return results;
        }

        public List<HierarchyDocument> GetDocumentsBySearchQuery(SearchQuery searchQuery)
        {
            // Same filtering as GetDocumentsBySearchUri, but the hits come from SearchFreeText.
            var searchResult = SearchFreeText(searchQuery);
            var results = new List<HierarchyDocument>();
            var userList = FieldLabels;
            foreach (var item in searchResult.Items.Where(x => x.ItemType == NorneniaItemType.Document))
            {
                try
                {
                    var doc = GetDocumentInternal(item.ItemUri, false, userList);
                    if (doc != null)
                    {
                        if (!string.IsNullOrEmpty(doc.WebDavName))
                        {
                            results.Add(doc);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The failure is logged and the loop moves on to the next hit.
                    Nornenia.Unify.Common.Extensions.MyError(log, DocumentLoadErrorText, ex, []);
                }
            }
            return results;
        }
    }
}
