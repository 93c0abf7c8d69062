/*
 * Builds pages and counts for a document list addressed by a URI string. Rows come back as
 * dictionaries keyed by the column names a SchemaMap assigns. A few fixed navigation URIs are
 * served from helper lists or from a search result cached in MemoryCache, using the default
 * element format and schema. Any other URI is parsed into an item URI. For most sites its linked
 * documents are listed first, and then a filtered, paged document search runs. Each search row is
 * mapped column by column: user IDs are resolved to names through FieldLabels, and share and
 * reference status flags are swapped for statuses stored per item. DocListGetCount returns zero
 * for the navigation URIs and otherwise adds the filtered document count to the linked-document
 * count.
 */
using Nornenia.API;
using Nornenia.Archive;
using Nornenia.Archive.API;
using Nornenia.DB; using static Nornenia.DB.DBAccess;
using Nornenia.Unify.Common;
using Scriban;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.IO;
using System.Linq;
using System.Runtime.Caching;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Web;
using System.Web;
using wpcommon;

namespace Nornenia.Unify.WCF
{
    public partial class UnifyWcf : IUnifyWcf, IUnifyFeed
    {
        #region " IUnifyWcf Members "

        /// <summary>
        /// Returns one page of list rows for request.Uri. A URI that is null or empty, or that
        /// matches a special branch yielding no data, gives an empty list. Only a URI that
        /// TryCreateItemUri cannot parse gives null, so callers can tell "not addressable" apart
        /// from "no documents".
        /// </summary>
        public List<Dictionary<string, object>> DocListGetPageWithLinks(DocListPageRequest request)
        {
            Extensions.MyInfo(log, "START", "inPoint.Hierarchy.UnifyWcf");
            Extensions.Debug(log, () => "START #IN: params: uri: " + (request.Uri ?? "<empty>") + "; maxcount: " + request.PageSize + "; index: " + request.RequestedIndex + "; filter: " + string.Join(",", request.Filter));
            // This mutates the caller's request. BuildSearchOptions later reads the incremented
            // value, so a requested index of 0 reaches the search as 1.
            request.RequestedIndex++;

            List<Dictionary<string, object>> ret = new List<Dictionary<string, object>>();

            // Because ret already holds an empty list, a missing or empty URI falls through to the
            // end and returns it.
            if (request.Uri is string uri && !string.IsNullOrEmpty(uri))
            {
                if (uri.Equals("sharedhierarchydocs"))
                {
                    // Each fixed navigation URI passes a null item URI to the converter, since
                    // these lists have no parent item to relocate links under.
                    List<HierarchyDocument> docs = GetSharedHierarchyDocuments();
                    ret = ConvertHDocsToResultWithLinks2(null, docs, ElementFormat.GetCompleteDefaultElementFormat(), SchemaRetriever.GetDefaultSchema(SchemaDetails.Documents));
                }
                else if (uri.Equals("favorites"))
                {
                    List<HierarchyDocument> docs = GetFavoriteDocuments();
                    ret = ConvertHDocsToResultWithLinks2(null, docs, ElementFormat.GetCompleteDefaultElementFormat(), SchemaRetriever.GetDefaultSchema(SchemaDetails.Documents));
                }
                else if (uri.Equals("allRecycleBinItems"))
                {
                    List<HierarchyDocument> docs = GetRecycleBinDocuments();
                    ret = ConvertHDocsToResultWithLinks2(null, docs, ElementFormat.GetCompleteDefaultElementFormat(), SchemaRetriever.GetDefaultSchema(SchemaDetails.Documents));
                }
                else if (uri.Equals("allLatestDocVersions"))
                {
                }
                else if (uri.StartsWith("searchresult"))
                {
                    // The cache key is the full "searchresult..." URI, and the entry is expected
                    // to be a tuple of documents, element format and schema. If no entry exists
                    // for the key, the page stays empty.
                    ObjectCache memoryCache = MemoryCache.Default;
                    if (memoryCache.Contains(uri))
                    {
                        Tuple<List<HierarchyDocument>, ElementFormat, SchemaMap> result = memoryCache.Get(uri) as Tuple<List<HierarchyDocument>, ElementFormat, SchemaMap>;
                        ret = ConvertHDocsToResultWithLinks2(null, result.Item1, result.Item2, result.Item3);
                    }
                }
                else
                {
                    // An unparsable URI returns null at once. It skips the search and logs END
                    // before the shared exit below.
                    var parsedUri = TryCreateItemUri(uri);
                    ItemUriUtil prop = parsedUri == null ? null : new ItemUriUtil(parsedUri);
                    if (prop == null)
                    {
                        ret = null;
                        Extensions.MyInfo(log, "END", "inPoint.Hierarchy.UnifyWcf");
                        Extensions.Debug(log, () => "END #OUT: " + Extensions.ToStringEx(ret));
                        return ret;
                    }
                    // SingleOrDefault expects at most one site item whose base path matches this
                    // URI. If no site matches, both flags stay false and the URI is treated like
                    // an ordinary hierarchy item.
                    SiteItem siteItem = SiteItems.SingleOrDefault(si => prop is { } && prop.ContainsBasepath(si.Properties));
                    bool isDms = siteItem?.SiteType == HierarchySiteType.ArchivTraffic;
                    bool isDiagram = siteItem?.SiteType == HierarchySiteType.Diagramm;

                    // The documents schema depends on the hierarchy ID and on the URI's first
                    // primary key, which is converted to an int.
                    SchemaMap schemaMap = SchemaRetriever.GetSchema(SchemaDetails.Documents, prop.OriginalItemURI("inPoint.Hierarchy.UnifyWcf").HierarchyID, Convert.ToInt32(prop.OriginalItemURI("inPoint.Hierarchy.UnifyWcf").FirstPrimaryKeyAsString));

                    ElementFormat elementFormat = null;

                    // Archive-traffic and diagram sites get no linked documents. For other sites
                    // the linked rows are added before the search rows, so they head the page.
                    if (!isDms && !isDiagram)
                    {
                        elementFormat = GetElementFormatByItemUri((string)prop.OriginalItemURI("inPoint.Hierarchy.UnifyWcf"));
                        List<HierarchyDocument> docs = GetLinkedDocuments(prop, elementFormat);
                        ret.AddRange(ConvertHDocsToResultWithLinks2(prop, docs, elementFormat, schemaMap));
                    }

                    // Filters, page size and the incremented index are turned into search
                    // parameters and options against this URI's schema.
                    List<SearchParam> searchParams = BuildSearchParams(SchemaDetails.Documents, request.Filter, prop, schemaMap);
                    Nornenia.API.SearchOptions searchOptions = BuildSearchOptions(request, schemaMap);
                    Nornenia.API.Result.DocumentResult searchResult = norneniaWcf.GetFilteredDocuments((string)prop.OriginalItemURI("inPoint.Hierarchy.UnifyWcf"), searchParams, searchOptions);

                    if (searchResult != null && searchResult.Documents != null && searchResult.Documents.Count > 0)
                    {
                        // Loaded lazily, at most once per call, and only when a row carries a
                        // share or reference flag. Later rows reuse the same dictionary.
                        Dictionary<string, ItemStatuses> itemStatuses = null;
                        foreach (Nornenia.API.Result.DocumentRow row in searchResult.Documents)
                        {
                            Dictionary<string, object> dic = new Dictionary<string, object>();

                            // A row without properties still adds an empty dictionary below, so
                            // the page keeps one entry per search row.
                            if (row?.Properties is Dictionary<string, Nornenia.API.Result.ColumnValue> { Count: > 0 } dbRow)
                            {
                                foreach (var cv in dbRow)
                                {
                                    Func<bool> hasColumnKey = () => !string.IsNullOrEmpty(cv.Key);
                                    Func<bool> hasColumnValue = () => cv.Value != null;
                                    Func<bool> existsInSchema = () => schemaMap.ContainsColumn(cv.Key);
                                    // Only non-empty keys with a value that the schema knows are
                                    // copied, each under the schema's mapped name. Unknown columns
                                    // are dropped.
                                    if (hasColumnKey() && hasColumnValue() && existsInSchema())
                                    {
                                        // The file name is shown without its extension, so
                                        // "report.pdf" becomes "report". If Path rejects the value
                                        // with an ArgumentException, the raw value is kept and the
                                        // error is logged.
                                        if (cv.Key.Equals("Filename"))
                                        {
                                            try
                                            {
                                                dic[schemaMap[cv.Key]] = Path.GetFileNameWithoutExtension(cv.Value.Value as string);
                                            }
                                            catch (ArgumentException ex)
                                            {
                                                Extensions.Exception(log, ex, string.Format("Could not remove the extension from file name {0}", Extensions.ToStringEx(cv.Value.Value)));
                                                dic[schemaMap[cv.Key]] = cv.Value.Value;
                                            }
                                        }
                                        else
                                        {
                                            dic[schemaMap[cv.Key]] = cv.Value.Value;
                                        }
                                    }
                                }
                                if (schemaMap.ContainsColumn(SchemaMap.ITEMURI))
                                {
                                    // The row's URI is rebuilt from its text URI and EID,
                                    // relocated under the requested item URI, and stored in its
                                    // short form.
                                    dic[schemaMap[SchemaMap.ITEMURI]] = LinkUtil.RelocateChilds(prop.ItemURI("inPoint.Hierarchy.UnifyWcf"), new ItemURI(row.TextUri, new Archive.EID(row.Eid))).ShortUrl;
                                }
                                // ModifiedBy resolves to FieldLabels Item2. A value without '@' is
                                // matched as an int against the key. A value such as "abc@host" is
                                // first matched by "abc" against Item2, then as a whole against
                                // Item3. If nothing matches, the raw ID is kept, and a missing or
                                // DBNull column gives an empty string.
                                if (schemaMap.ContainsColumn("ModifiedBy"))
                                {
                                    string val = string.Empty;
                                    if (dbRow.TryGetValue(HierarchyDocument.ColumnName(DocumentField.ModifiedBy), out var valueEmail) && valueEmail is { } && valueEmail.HasValue && valueEmail.Value != DBNull.Value)
                                    {
                                        string id = valueEmail.Value as string;
                                        int tenantId = norneniaWcf.CurrentNorneniaUser.TenantId;
                                        KeyValuePair<int, Tuple<string, string, string>> ucIdInfo = default(KeyValuePair<int, Tuple<string, string, string>>);
                                        if (!id.Contains('@'))
                                        {
                                            ucIdInfo = FieldLabels.FirstOrDefault(pair => !pair.Value.Item2.Contains('@') && pair.Key == Convert.ToInt32(id));
                                        }
                                        if (ucIdInfo.Value == null)
                                        {
                                            if (id.Contains('@'))
                                            {
                                                string email = id.Substring(0, id.IndexOf('@'));
                                                ucIdInfo = FieldLabels.FirstOrDefault(pair => !pair.Value.Item2.Contains('@') && pair.Value.Item2 == email);
                                                if (ucIdInfo.Value == null)
                                                {
                                                    ucIdInfo = FieldLabels.FirstOrDefault(pair => id != null && pair.Value.Item3.Equals(id));
                                                }
                                            }
                                        }
                                        if (ucIdInfo.Value != null)
                                        {
                                            val = ucIdInfo.Value.Item2; // email
                                        }
                                        else // could not find the mail, so put the userid into this field
                                        {
                                            val = id;
                                        }
                                    }

                                    dic[schemaMap["ModifiedBy"]] = val;
                                }
                                if (schemaMap.ContainsColumn("CheckedOutBy"))
                                {
                                    string val = string.Empty;
                                    if (dbRow.TryGetValue(HierarchyDocument.ColumnName(DocumentField.CheckInOut), out var valueEmail) && valueEmail is { } && valueEmail.HasValue && valueEmail.Value != DBNull.Value)
                                    {
                                        // CheckedOutBy is matched only against Item3. Unlike
                                        // ModifiedBy it has no raw-value fallback, so an unmatched
                                        // value leaves an empty string.
                                        KeyValuePair<int, Tuple<string, string, string>> ucIdInfo = FieldLabels.FirstOrDefault(pair => pair.Value.Item3.Equals(valueEmail.Value));
                                        if (ucIdInfo.Value != null)
                                        {
                                            val = ucIdInfo.Value.Item2;
                                        }
                                    }

                                    dic[schemaMap["CheckedOutBy"]] = val;
                                }
                                if (schemaMap.ContainsColumn("CreatedBy"))
                                {
                                    // Follows the same lookup order as ModifiedBy, but reads the
                                    // Creator column.
                                    string val = string.Empty;
                                    if (dbRow.TryGetValue(HierarchyDocument.ColumnName(DocumentField.Creator), out var valueEmail) && valueEmail is { } && valueEmail.HasValue && valueEmail.Value != DBNull.Value)
                                    {
                                        string id = valueEmail.Value as string;
                                        int tenantId = norneniaWcf.CurrentNorneniaUser.TenantId;
                                        KeyValuePair<int, Tuple<string, string, string>> ucIdInfo = default(KeyValuePair<int, Tuple<string, string, string>>);
                                        if (!id.Contains('@'))
                                        {
                                            ucIdInfo = FieldLabels.FirstOrDefault(pair => !pair.Value.Item2.Contains('@') && pair.Key == Convert.ToInt32(id));
                                        }
                                        if (ucIdInfo.Value == null)
                                        {
                                            if (id.Contains('@'))
                                            {
                                                string email = id.Substring(0, id.IndexOf('@'));
                                                ucIdInfo = FieldLabels.FirstOrDefault(pair => !pair.Value.Item2.Contains('@') && pair.Value.Item2 == email);
                                                if (ucIdInfo.Value == null)
                                                {
                                                    ucIdInfo = FieldLabels.FirstOrDefault(pair => id != null && pair.Value.Item3.Equals(id));
                                                }
                                            }
                                        }
                                        if (ucIdInfo.Value != null)
                                        {
                                            val = ucIdInfo.Value.Item2; // email
                                        }
                                        else // could not find the mail, so put the userid into this field
                                        {
                                            val = id;
                                        }
                                    }

                                    dic[schemaMap["CreatedBy"]] = val;
                                }
                                if (schemaMap.ContainsColumn(SchemaMap.EXTENSIONICON))
                                {
                                    // Archive-traffic sites always get this fixed icon name. Other
                                    // sites copy the stored icon, and when that column is absent
                                    // or DBNull, no icon key is written at all.
                                    if (isDms)
                                    {
                                        dic[schemaMap[SchemaMap.EXTENSIONICON]] = "ic_sfaicon_pdf";
                                    }
                                    else
                                    {
                                        if (dbRow.TryGetValue(HierarchyDocument.ColumnName(DocumentField.ExtensionIcon), out var valueIcon) && valueIcon is { } && valueIcon.HasValue && valueIcon.Value != DBNull.Value)
                                        {
                                            dic[schemaMap[SchemaMap.EXTENSIONICON]] = valueIcon.Value;
                                        }
                                    }
                                }
                                if (schemaMap.ContainsColumn(SchemaMap.ITEM_STATUS))
                                {
                                    // Starts from the stored status bits, or 0 when absent, and
                                    // then adds checkout and share information.
                                    int statusInt = 0;
                                    if (dbRow.TryGetValue(HierarchyDocument.ColumnName(DocumentField.Status), out var valueStatus2) && valueStatus2 is { } && valueStatus2.HasValue && valueStatus2.Value != DBNull.Value)
                                    {
                                        statusInt = Convert.ToInt32(valueStatus2.Value);
                                    }

                                    // A non-empty checkout name sets CheckedOutByMe when the row is
                                    // checked out to the current user, otherwise CheckedOutBy.
                                    if (!string.IsNullOrEmpty(row.CheckoutName))
                                    {
                                        // For example, stored status 0 on a row checked out to the
                                        // current user becomes CheckedOutByMe. The same row
                                        // checked out to someone else gets CheckedOutBy instead.
                                        statusInt |= (int)(row.CheckOutStatus == CheckOutStatus.CheckedOutToMe ? ItemStatuses.CheckedOutByMe : ItemStatuses.CheckedOutBy);
                                    }

                                    ItemStatuses itemStatus = (ItemStatuses)statusInt;
                                    // Share and reference flags on the row only signal that the
                                    // real per-item status must be looked up.
                                    if (itemStatus.HasFlag(ItemStatuses.ShareReadonly) || itemStatus.HasFlag(ItemStatuses.ShareReadwrite) || itemStatus.HasFlag(ItemStatuses.ReferenceType))
                                    {
                                        if (itemStatuses == null)
                                        {
                                            // The connection is disposed right after the lookup.
                                            // The statuses are fetched for the requested item URI
                                            // and the current user's ID.
                                            using (NorneniaDBConnection connection = ConfigurationFileManager.NorneniaDbConnection)
                                            {
                                                itemStatuses = GetItemStatusesByUrl(connection, null, prop.OriginalItemURI("inPoint.Hierarchy.UnifyWcf"), norneniaWcf.CurrentNorneniaUser.Id.Value);
                                            }
                                        }

                                        // The three marker flags are cleared first. Then any
                                        // stored status is OR-ed in, keyed by the row's short URL
                                        // with its share part removed.
                                        itemStatus &= ~ItemStatuses.ReferenceType & ~ItemStatuses.ShareReadonly & ~ItemStatuses.ShareReadwrite;
                                        ItemURI content = new ItemURI(row.TextUri, new Archive.EID(row.Eid));
                                        content.RemoveShare();
                                        if (itemStatuses.TryGetValue(content.ShortUrl, out ItemStatuses status))
                                        {
                                            itemStatus |= status;
                                        }

                                        // Without this write-back, the merged flags would be lost,
                                        // because the dictionary stores statusInt rather than
                                        // itemStatus.
                                        statusInt = (int)itemStatus;
                                    }

                                    dic[schemaMap[SchemaMap.ITEM_STATUS]] = statusInt;
                                }
                            }
                            // Rows are appended after any linked-document rows added earlier in
                            // this branch.
                            ret.Add(dic);
                        }
                    }
                }
            }

            Extensions.MyInfo(log, "END", "inPoint.Hierarchy.UnifyWcf");
            Extensions.Debug(log, () => "END #OUT: " + Extensions.ToStringEx(ret));
            return ret;
        }
        /// <summary>
        /// Counts the documents for a list URI. It returns 0 for navigation URIs, for both
        /// distinct-values metadata URIs, and for URIs that cannot be parsed.
        /// </summary>
        public int DocListGetCount(object uri, List<DocListFilter> filter)
        {
            Extensions.MyInfo(log, "START", "inPoint.Hierarchy.UnifyWcf");
            Extensions.Debug(log, () => "START #IN: params: uri: " + (uri ?? "<empty>") + "; filter: " + string.Join(",", filter));

            int retInt = 0;
            string uriString = uri as string;
            // The distinct-values metadata URI is checked twice, formatted with 0 and with -1,
            // because both forms count as navigation items.
            if (string.IsNullOrEmpty(uriString) || uriString.Equals("sharedhierarchydocs") ||
                uriString.Equals("favorites") || uriString.Equals("allRecycleBinItems") || uriString.Equals("allLatestDocVersions") || uriString.StartsWith("searchresult")
                || uriString.Equals(string.Format(HierarchyJob.DistinctValuesMetadataUri, 0)) || uriString.Equals(string.Format(HierarchyJob.DistinctValuesMetadataUri, -1)))
            {
                retInt = 0; // do not use this function for navigation items
            }
            else
            {
                var parsedUri = TryCreateItemUri(uriString);
                ItemUriUtil prop = parsedUri == null ? null : new ItemUriUtil(parsedUri);
                if (prop == null)
                {
                    retInt = 0;
                }
                else
                {
                    // filtered count
                    List<SearchParam> searchParams = BuildSearchParams(SchemaDetails.Documents, filter, prop, null);

                    // The filter parameters are built with a null schema map, unlike the page
                    // method, which passes the item's schema.
                    int ret = norneniaWcf.HierarchyGetDocumentCount((string)prop.OriginalItemURI("inPoint.Hierarchy.UnifyWcf"), searchParams);

                    // The linked-document count is added for every parsed URI, whatever the site
                    // type.
                    int shareCount = CountLinkedDocuments(prop);
                    retInt = ret + shareCount;
                }
            }
            Extensions.MyInfo(log, "END", "inPoint.Hierarchy.UnifyWcf");
            Extensions.Debug(log, () => "END #OUT: " + Extensions.ToStringEx(retInt));
            return retInt;
        }
        #endregion

    }
}
