/*
 * Works out which schema and hierarchy level go with a session id, and where a selected document
 * sits in a document list. GetSchemaAndHierarchyLevel branches on the session id: a few fixed
 * numeric ids and "-1" map to site root items, ids with the search-form prefix are resolved by
 * rerunning the stored favorite search, and anything else is parsed as an item URI. On the
 * favorite-search path the found documents, element format and schema are also put in
 * MemoryCache.Default under the session id for one minute. DocListGetPositionForSelect builds
 * search params and options from the request, asks the hierarchy service for the document's
 * position and shifts a positive result by the count of linked documents.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Caching;
using Nornenia.API;
using Nornenia.Archive;
using Nornenia.Archive.API;
using Nornenia.Unify.Common;
using Nornenia.WCF;
using HierarchyModule;
using Exception = System.Exception;
using Search = Nornenia.Unify.Common.Search;

namespace Nornenia.Unify.WCF
{
    public partial class UnifyWcf : IUnifyWcf, IUnifyFeed
    {
        /// <summary>
        /// Gives (null, null) when the id is empty or unparseable, or when the favorite search
        /// cannot be loaded or deserialized; the other outcomes return a schema with a level.
        /// </summary>
        private (SchemaMap schema, HierarchyLevel level) GetSchemaAndHierarchyLevel(string sessionId)
        {
            if (string.IsNullOrEmpty(sessionId))
                return (null, null);
            // Each branch calls this factory at most once, so each lookup gets a new Services
            // instance.
            Func<Services> GetIHierarchyServiceInstance = () => new Services();
            
            // The ids 10000, 10005, 10007, 10008 and the string "0" all share the folders-root
            // branch with the default documents schema.
            if (sessionId.Equals(10000.ToString()) || sessionId.Equals(10005.ToString()) || sessionId.Equals(10007.ToString()) || sessionId.Equals(10008.ToString()) || sessionId.Equals($"{0}"))
            {
                // SiteItems must hold an item whose URI contains the folders root id followed by a
                // dot; its hierarchy id picks the root level.
                ItemURI itemUri = new ItemURI(SiteItems.FirstOrDefault(si => si.ItemUri.Contains(AUItemID.FoldersRootItemsIDString + ".")).ItemUri);
                return (SchemaRetriever.GetDefaultSchema(SchemaDetails.Documents),
                    GetIHierarchyServiceInstance().GetRootHierarchyLevel(itemUri.HierarchyID).FolderLevel.FolderLevel);
            }
            else if (sessionId.Equals($"{-1}"))
            {
                // For "-1" the favorite-searches root item supplies the hierarchy, while the
                // schema is the mail schema rather than the default one.
                ItemURI itemUri = new ItemURI(SiteItems.FirstOrDefault(si => si.ItemUri.Contains(AUItemID.FavoriteSearchesRootItemsIDString + ".")).ItemUri);
                return (SchemaRetriever.GetMailSchema(SchemaDetails.Documents), GetIHierarchyServiceInstance().GetRootHierarchyLevel(itemUri.HierarchyID).FolderLevel.FolderLevel);
            }
            else if (sessionId.StartsWith(ItemURI.SEARCH_FORM_AU_HISROOT_UPPER))
            {
                #region Favorite search

                var favoriteSearch = TryCreateItemUri(sessionId);

                if (favoriteSearch == null)
                {
                    return (null, null);
                }
                
                if (!favoriteSearch.IsSearchForm)
                {
                    log.Error($"GetSchemaForFavoriteSearch: TryCreateItemUri returned a non search form SU: {favoriteSearch}");
                    return (null, null);
                }

                // The stored terms are matched to this search form by SearchFormSessionId against
                // the URI's first primary key; no match leaves termForFavoriteSearch null, which
                // the next check catches.
                List<FavoriteSearchItem> favoriteSearchTerms =
                    GetFavoriteSearchTerms(0);
                if (favoriteSearchTerms == null || favoriteSearchTerms.Count == 0)
                {
                    log.Error("GetSchemaForFavoriteSearch: GetDocumentsBySearchQuery(searchQuery).Count == 0");
                    return (null, null);
                }
                FavoriteSearchItem termForFavoriteSearch = favoriteSearchTerms.FirstOrDefault(fst =>
                    fst.SearchFormSessionId.Equals(favoriteSearch.FirstPrimaryKeyAsString));

                if (string.IsNullOrEmpty(termForFavoriteSearch?.SearchTerm))
                {
                    log.Error($"GetSchemaForFavoriteSearch: termForFavoriteSearch?.SearchTerm returned a null or empty string for {favoriteSearch}");
                    return (null, null);
                }
                
                Search.SearchQuery searchQuery = null;
                // A deserialization exception is only logged, so searchQuery stays null and the
                // null check below returns (null, null).
                try
                {
                    searchQuery =
                        SerializationHelper.FromJSONSearchQuery(termForFavoriteSearch.SearchTerm);
                }
                catch (Exception ex)
                {
                    log.Exception(ex, "GetSchemaForFavoriteSearch: element => SerializationHelper.FromJSONSearchQuery(" + termForFavoriteSearch.SearchTerm.ToStringEx() + ")");
                }
                
                if (searchQuery == null)
                {
                    log.Error("GetSchemaForFavoriteSearch: searchQuery is null");
                    return (null, null);
                }

                // Only the first page of up to 99 results is fetched, widened to all item types,
                // so the schema choice and the cached list rest on at most 99 documents.
                searchQuery.Page = 0;
                searchQuery.PageSize = 99;
                searchQuery.AddSearchParam(Search.SearchParam.CreateItemTypeParam(Search.ItemType.All));
                var docs = GetDocumentsBySearchQuery(searchQuery);
                // With no matches, an empty list is cached with the complete default format, and
                // the folders root level is returned.
                if(docs == null ||docs.Count == 0)
                {
                    SchemaMap schema = SchemaRetriever.GetDefaultSchema(SchemaDetails.Documents);
                    // MemoryCache.Add leaves an existing entry in place, so a repeat call within
                    // the minute keeps the earlier cached tuple.
                    MemoryCache.Default.Add(sessionId, new Tuple<List<HierarchyDocument>, ElementFormat, SchemaMap>(new List<HierarchyDocument>(),
                            ElementFormat.GetCompleteDefaultElementFormat(), schema),
                        new CacheItemPolicy() { AbsoluteExpiration = DateTime.Now.AddMinutes(1) });
                    ItemURI itemUri = new ItemURI(this.SiteItems.FirstOrDefault(si => si.ItemUri.Contains(AUItemID.FoldersRootItemsIDString + ".")).ItemUri);
                    return (schema, GetIHierarchyServiceInstance().GetRootHierarchyLevel(itemUri.HierarchyID).FolderLevel.FolderLevel);
                }

                // Stays true only if every document URI can be cut at its first "(" below; one
                // failure sends all documents down the default-schema fallback.
                bool allParseable = true;
                HashSet<string> PlainItemURIS = new HashSet<string>();
                foreach (HierarchyDocument hierarchyDocument in docs)
                {
                    try
                    {
                        // Keeps the text before the first "(", so "ABC(1)" becomes "ABC"; a URI
                        // without "(" makes IndexOf return -1 and Substring throw, which is
                        // caught. The set merges documents with the same prefix.
                        PlainItemURIS.Add(hierarchyDocument.ItemUri.Substring(0, hierarchyDocument.ItemUri.IndexOf("(")));
                    }
                    catch (Exception ex)
                    {
                        log.Exception(ex, $"GetSchemaForFavoriteSearch: hierarchyDocument {hierarchyDocument.ItemUri.ToStringEx()} could not be parsed ( SU or element )");
                        allParseable = false;
                    }
                }

                if (allParseable)
                {
                    List<ItemURI> itemUris =
                        PlainItemURIS.Select(su => new ItemURI(su)).ToList();
                    // First cannot fail here, because docs is non-empty and every entry parsed, so
                    // the set holds at least one URI.
                    ItemURI firstItemUri = itemUris.First();
                    // A specific format is tried only when all documents come from the same
                    // hierarchy.
                    if (itemUris.All(e => e.HierarchyID == firstItemUri.HierarchyID))
                    {
                        // Each first primary key must be numeric for Convert.ToInt32; duplicate
                        // keys collapse in the set before the element-format check.
                        HashSet<int> ids = new HashSet<int>(itemUris.Select(e => Convert.ToInt32(e.FirstPrimaryKeyAsString)));
                        if (elementFormatManager.CheckIfAllHaveTheSameEF(firstItemUri.HierarchyID, ids))
                        {
                            // Since all folders share one element format, the first URI's folder
                            // stands for all of them when fetching the format.
                            int folderId = Convert.ToInt32(firstItemUri.FirstPrimaryKeyAsString);
                            ElementFormat ef = elementFormatManager.GetElementFormatForFolderId(firstItemUri.HierarchyID, folderId, norneniaWcf.CurrentNorneniaUser.TenantId);
                            SchemaMap schema = SchemaRetriever.GetSchemaForFormat(SchemaDetails.Documents, ef);
                            MemoryCache.Default.Add(sessionId, new Tuple<List<HierarchyDocument>, ElementFormat, SchemaMap>(docs, ef,
                                    schema),
                                new CacheItemPolicy() { AbsoluteExpiration = DateTime.Now.AddMinutes(1) });
                            // Unlike the fallbacks, the level comes from the first URI's own
                            // hierarchy and level ids, not the folders root.
                            HierarchyLevel hardLevel =
                                GetIHierarchyServiceInstance().GetHierarchyLevel(firstItemUri.HierarchyID,
                                    firstItemUri.LevelID);
                            return (schema, hardLevel);
                        }
                      else
                        {
                            // Documents in one hierarchy but with differing element formats fall
                            // back to the default schema; the real document list is still cached.
                            SchemaMap schema = SchemaRetriever.GetDefaultSchema(SchemaDetails.Documents);
                            MemoryCache.Default.Add(sessionId, new Tuple<List<HierarchyDocument>, ElementFormat, SchemaMap>(docs,
                                    ElementFormat.GetCompleteDefaultElementFormat(), schema),
                                new CacheItemPolicy() { AbsoluteExpiration = DateTime.Now.AddMinutes(1) });
                            ItemURI itemUri = new ItemURI(this.SiteItems.FirstOrDefault(si => si.ItemUri.Contains(AUItemID.FoldersRootItemsIDString + ".")).ItemUri);
                            return (schema, GetIHierarchyServiceInstance().GetRootHierarchyLevel(itemUri.HierarchyID).FolderLevel.FolderLevel);
                        }
                    }
                    else
                    {
                        // Documents spread over several hierarchies get the same default-schema
                        // fallback.
                        SchemaMap schema = SchemaRetriever.GetDefaultSchema(SchemaDetails.Documents);
                        MemoryCache.Default.Add(sessionId, new Tuple<List<HierarchyDocument>, ElementFormat, SchemaMap>(docs,
                                ElementFormat.GetCompleteDefaultElementFormat(), schema),
                            new CacheItemPolicy() { AbsoluteExpiration = DateTime.Now.AddMinutes(1) });
                        ItemURI itemUri = new ItemURI(this.SiteItems.FirstOrDefault(si => si.ItemUri.Contains(AUItemID.FoldersRootItemsIDString + ".")).ItemUri);
                        return (schema, GetIHierarchyServiceInstance().GetRootHierarchyLevel(itemUri.HierarchyID).FolderLevel.FolderLevel);
                    }
                }
                else
                {
                    // Reached when at least one document URI could not be cut at "(".
                    SchemaMap schema = SchemaRetriever.GetDefaultSchema(SchemaDetails.Documents);
                    MemoryCache.Default.Add(sessionId, new Tuple<List<HierarchyDocument>, ElementFormat, SchemaMap>(docs,
                            ElementFormat.GetCompleteDefaultElementFormat(), schema),
                        new CacheItemPolicy() { AbsoluteExpiration = DateTime.Now.AddMinutes(1) });
                    ItemURI itemUri = new ItemURI(this.SiteItems.FirstOrDefault(si => si.ItemUri.Contains(AUItemID.FoldersRootItemsIDString + ".")).ItemUri);
                    return (schema, GetIHierarchyServiceInstance().GetRootHierarchyLevel(itemUri.HierarchyID).FolderLevel.FolderLevel);
                }

                #endregion
            }
            else
            {
                // Any other session id is treated as an item URI; if it does not parse, there is
                // nothing to resolve.
                ItemURI itemURI = TryCreateItemUri(sessionId);
                if (itemURI == null)
                {
                    return (null, null);
                }
                ItemUriUtil util = new ItemUriUtil(itemURI);

                ItemURI su = util.OriginalItemURI("");
                // A hierarchy that belongs to a mail root site item gets the flat schema for the
                // current tenant and the root level itself, not its nested FolderLevel.
                if (SiteItems.Any(si => si.ItemUri.Contains(AUItemID.AccessUnifyMailRootItemsIDString + ".") && new ItemURI(si.ItemUri).HierarchyID == su.HierarchyID))
                {
                    return (SchemaRetriever.GetFlatAUSchemaInternal(SchemaDetails.Documents, su.HierarchyID, norneniaWcf.CurrentNorneniaUser.TenantId),
                        GetIHierarchyServiceInstance().GetRootHierarchyLevel(su.HierarchyID));
                }

                // Otherwise the schema is chosen by hierarchy and by the first primary key as a
                // folder id, which must be numeric, and the level comes from the URI's level id.
                return (SchemaRetriever.GetSchema(SchemaDetails.Documents, su.HierarchyID,
                        Convert.ToInt32(su.FirstPrimaryKeyAsString)),
                    GetIHierarchyServiceInstance().GetHierarchyLevel(su.HierarchyID, su.LevelID));
            }
        }

        /// <summary>
        /// Returns 0 when the request is null, when selectUri is not a non-empty string, or when it
        /// does not parse as an item URI; otherwise the position from the hierarchy service, offset
        /// as below.
        /// </summary>
        public int DocListGetPositionForSelect(DocListPageRequest request, object selectUri)
        {
            Extensions.MyInfo(log, "PAMWCF.Method",
                "DocListGetPositionForSelect");
            Extensions.Debug(log, () => "request: " + request.ToStringEx() + ", selectUri: " + selectUri.ToStringEx());

            // The as-cast turns any non-string selectUri into null, which takes the early return
            // of 0.
            string selectUriStr = selectUri as string;
            if (request == null || string.IsNullOrEmpty(selectUriStr))
            {
                Extensions.MyInfo(log, "PAMWCF.SetResultValue", "DocListGetPositionForSelect");
                log.Debug($"DocListGetPositionForSelect: position used: {0}");
                return 0;
            }

            ItemURI parsedUri = TryCreateItemUri(selectUri as string);
            ItemUriUtil uri = parsedUri == null ? null : new ItemUriUtil(parsedUri);
            if (uri == null)
            {
                Extensions.MyInfo(log, "PAMWCF.SetResultValue", "DocListGetPositionForSelect");
                log.Debug($"DocListGetPositionForSelect: position used: {0}");
                return 0;
            }

            // The schema is resolved from the original URI's hierarchy and its first primary key,
            // which must convert to an int.
            SchemaMap schema = SchemaRetriever.GetSchema(SchemaDetails.Documents, uri.OriginalItemURI("DocListGetPositionForSelect").HierarchyID,
                Convert.ToInt32(uri.OriginalItemURI("DocListGetPositionForSelect").FirstPrimaryKeyAsString));

            // The request's filter, the selected URI and the schema together give the search
            // params that define the list the position is counted in.
            List<SearchParam> searchList = BuildSearchParams(SchemaDetails.Documents,
                request.Filter,
                uri, schema);

            Nornenia.API.SearchOptions options = BuildSearchOptions(request, schema);

            // A null result from HierarchyGetDocumentPosition yields position 0.
            int currentDocumentPosition = this.norneniaWcf
                .HierarchyGetDocumentPosition((string)uri.OriginalItemURI("DocListGetPositionForSelect"), searchList, null, options)
                ?.Position ?? 0;

            int searchFormOffset = CountLinkedDocuments(uri);
            // The linked-document offset is added only to positive positions: 5 with 3 linked
            // documents gives 8, while 0 stays 0.
            currentDocumentPosition = currentDocumentPosition > 0 ? currentDocumentPosition + searchFormOffset : currentDocumentPosition;

            Extensions.MyInfo(log, "PAMWCF.SetResultValue", "DocListGetPositionForSelect");
            log.Debug($"DocListGetPositionForSelect: position used: {currentDocumentPosition}");

            return currentDocumentPosition;
        }
    }
}
