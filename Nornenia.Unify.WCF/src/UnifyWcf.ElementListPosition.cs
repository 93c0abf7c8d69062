using System;
using System.Collections.Generic;
using System.Linq;

using Nornenia.API;
using Nornenia.Archive;
using Nornenia.Common;
using Nornenia.WCF;
using Nornenia.Unify.Common;
using Nornenia.Unify.CommonItemURI;
using NameValue = Nornenia.Unify.CommonItemURI.NameValue;
using ItemType = Nornenia.Unify.Common.Search.ItemType;

namespace Nornenia.Unify.WCF
{
    public partial class UnifyWcf : IUnifyWcf, IUnifyFeed
    {
        /// <summary>
        /// Get position for a specified uri within an element list.
        /// </summary>
        /// <param name="request">DocListPageRequest</param>
        /// <param name="selectUri">string</param>
        /// <returns>
        /// The 1-based position of the selected URI within the total query results.
        /// Returns 0 if the selectUri is not found in the query results.</returns>
        public int ElementListGetPositionForSelect(DocListPageRequest request, object selectUri)
        {
            log.MyInfo("BEGIN", "LOCAL");
            log.Debug(() => $"Select URI: {selectUri}");

            // A selectUri that is not a string becomes null here and gives 0, just like a missing
            // value.
            var sUri = selectUri as string;       
            if(request == null || string.IsNullOrEmpty(sUri))
            {
                log.MyInfo("END", "LOCAL");

                log.Debug($"END -> {0}");
                return 0;
            }

            var parsedUri = ParseItemUriWithoutEid(sUri);
            var uri = parsedUri == null ? null : new ItemUriUtil(parsedUri);
            if(uri == null)
            {
                log.MyInfo("END", "LOCAL");

                log.Debug($"END -> {0}");
                return 0;
            }

            // The schema is selected by hierarchy and the first primary key. Convert.ToInt32
            // throws if that key is not numeric.
            SchemaMap schemaMap = SchemaRetriever.GetSchema(SchemaDetails.Elements, uri.OriginalItemURI("LOCAL").HierarchyID, Convert.ToInt32(uri.OriginalItemURI("LOCAL").FirstPrimaryKeyAsString));

            //convert client filters/searchparams to list of Nornenia.Archive.SearchParams - to be used for search queries
            var searchParams = BuildSearchParams(
                SchemaDetails.Elements,
                request.Filter,
                uri,
                schemaMap);
          
            SearchOptions searchOptions = BuildSearchOptions(request, schemaMap);

            // The client's filters and sort decide the list order, so the same request must be
            // used here as for paging. Otherwise the position points at a different page.
            var h = norneniaWcf.HierarchyGetElementPosition((string)uri.OriginalItemURI("LOCAL"), searchParams, null, searchOptions);

            
            // A null result or a missing position counts as not found, so the method returns 0 in
            // both cases.
            var position = h?.Position ?? 0;

            // #18317 
            // if the found element is in some level involved in a 1:N join, we also need to search the levels above (based on the direction of the join) 
            // to be able to return the page with the found element (= page with its parent e.g. document of the element)

            var plusCount = CountLinkedElements(uri);

            // position if no 1:N join on the left side
            position = (position > 0) ? position + plusCount : position;

            log.MyInfo("END", "LOCAL");
            log.Debug($"END -> {position}");
            return position;
        }

        #region eD14535
        public int ElementListGetPostionForJumpTo(DocListPageRequest request, NameValue nameValue)
        {
            log.MyInfo("BEGIN", "LOCAL");
            log.Debug(() => $"Name value: {nameValue}");

            // An empty or valueless name/value pair cannot form a search condition, so the method
            // returns 0.
            if (request == null || nameValue == null || string.IsNullOrEmpty(nameValue.Name) || nameValue.IsEmpty || !nameValue.HasValue)
            {
                log.MyInfo("END", "LOCAL");

                log.Debug($"END -> {0}"); 
                return 0;
            }

            var parsedUri = ParseItemUriWithoutEid(request.Uri as string);
            var uri = parsedUri == null ? null : new ItemUriUtil(parsedUri);
            if (uri == null)
            {
                log.MyInfo("END", "LOCAL");

                log.Debug($"END -> {0}");
                return 0;
            }

            SchemaMap map = SchemaRetriever.GetSchema(SchemaDetails.Elements, uri.OriginalItemURI("LOCAL").HierarchyID, Convert.ToInt32(uri.OriginalItemURI("LOCAL").FirstPrimaryKeyAsString));
            // The first column matching the client name is used. If no column matches, the method
            // returns 0 with no search.
            string shortName = map.FindColumnNames(nameValue.Name).FirstOrDefault();

            if (shortName == null)
            {
                log.MyInfo("END", "LOCAL");

                log.Debug($"END -> {0}");
                return 0;
            }                

            List<SearchParam> searchParams = BuildSearchParams(
                SchemaDetails.Elements,
                request.Filter,
                uri,
                map);

            SearchOptions searchOptions = BuildSearchOptions(request, map);

            // search for next element with specified value (reuse existing PS function)
            var pageElementsSearchParams = new List<SearchParam>()
            {
                new SearchParam(shortName, false, SearchOperator.GreaterThanEqual, $"{nameValue.Value}")
            };

            var h = norneniaWcf.HierarchyGetElementPosition((string)uri.OriginalItemURI("LOCAL"), searchParams, pageElementsSearchParams, searchOptions);

            var position = h?.Position ?? 0;

            // #18317 
            // if the found element is in some level involved in a 1:N join, we also need to search the levels above (based on the direction of the join) 
            // to be able to return the page with the found element (= page with its parent e.g. document of the element)

            var plusCount = CountLinkedElements(uri);

            // position if no 1:N join on the left side
            position = (position > 0) ? position + plusCount : position;

            log.MyInfo("END", "LOCAL");
            log.Debug($"END -> {position}");
            return position;
        }

        // add count of all related levels above of document level 
        private int CountLinkedElements(ItemUriUtil uri)
        {
            var plusCount = 0;
            var links = norneniaWcf.ItemLink_GetLinksToTarget((string)uri.OriginalItemURI("GetLastDocumentPosition"), null, null, ItemLinkType.Relation);

            // Links whose target is a file or an attachment are not counted as parent levels.
            foreach (var link in links.Where(l => (l.Target.ItemType != ItemType.File && l.Target.ItemType != ItemType.Attachment)))
            {
                try
                {
                    // A link counts only when its source element can be loaded. A null element
                    // means the link adds nothing to the position.
                    if (GetElement(link.Source.ShortUrl) == null)
                    {
                        continue;
                    }
                    plusCount++;
                }
                catch (UnauthorizedAccessException)
                {
                }
            }

            return plusCount;
        }

        #endregion

        #region eD14150
        /// <summary> eD14150     
        /// Convert all HDocs to Json - with LATEST and LINKS
        /// </summary>
        private List<Dictionary<string, object>> ConvertHDocsToResultWithLinks2(ItemUriUtil relUri, List<HierarchyDocument> hdocs, ElementFormat format, SchemaMap schemaMap)
        {
            // Produces one dictionary per document, in the same order as hdocs, keyed by each
            // column's common name.
            var nd = new List<Dictionary<string, object>>();
            foreach(var doc in hdocs)
            {

                var values = new Dictionary<string, object>();

                foreach (var sc in schemaMap)
                {
                    // ITEM_URI
                    if (SchemaMap.ITEMURI.EqualsColumn(sc))
                    {
                        values[sc.CommonName] = doc.ItemUri;

                        continue;
                    }

                    if (SchemaMap.EXTENSIONICON.EqualsColumn(sc))
                    {
                        values[sc.CommonName] = doc.Extension;
                        continue;
                    }

                    if (SchemaMap.ITEM_STATUS.EqualsColumn(sc))
                    {
                        // The status is stored as its integer value, not as the enum.
                        values[sc.CommonName] = (int)doc.ItemStatus;
                        continue;
                    }

                    // Other columns are read through the document in the requested format.
                    var tmp = doc[sc.CommonName, format];
                    // Null and DBNull values are left out, so such columns have no key in the row
                    // at all.
                    if (tmp != null && tmp != DBNull.Value)
                        values[sc.CommonName] = tmp;
                }
                
                nd.Add(values);
            }
            return nd;
        }
        #endregion


        /// <summary>
        /// The error flag makes any remaining call fail to compile, not just warn.
        /// </summary>
        [Obsolete("Replaced by ConvertHDocsToResultWithLinks(). Will be removed after 2020.4!", true)]
        private List<Dictionary<string, object>> ConvertHDocsToResult(List<HierarchyDocument> docPage, ElementFormat format, SchemaMap schemaMap)
        {            
            var data = new List<Dictionary<string, object>>();
            foreach (var doc in docPage)
            {
                var values = new Dictionary<string, object>();
                foreach (var sc in schemaMap)
                {
                    // ITEM_URI
                    if (SchemaMap.ITEMURI.EqualsColumn(sc))
                    {
                        values[sc.CommonName] = doc.ItemUri;
                        continue;
                    }

                    if (SchemaMap.EXTENSIONICON.EqualsColumn(sc))
                    {
                        values[sc.CommonName] = doc.Extension;
                        continue;
                    }

                    if (SchemaMap.ITEM_STATUS.EqualsColumn(sc))
                    {
                        values[sc.CommonName] = (int)doc.ItemStatus;
                        continue;
                    }

                    var tmp = doc[sc.CommonName, format];
                    if (tmp != null && tmp != DBNull.Value)
                        values[sc.CommonName] = tmp;
                }
                data.Add(values);
            }
            return data;
        }
    }
}
