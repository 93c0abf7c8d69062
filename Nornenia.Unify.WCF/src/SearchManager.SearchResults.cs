/*
 * Turns full-text search service results into the application's search result items, and runs
 * full-text, hash, did-you-mean and search-as-you-type queries against a search proxy. The query
 * methods gather filters from the search URI and the caller's parameters, call the proxy with the
 * current user's id, and dispose the proxy afterwards. DoFulltextSearch and SearchByHash then pass
 * the raw hits through ConvertSearchResults and elementFormatManager.ApplySearchResultFields to
 * build a SearchResult DTO. Category contextor lookups and the element format filter are handed to
 * CachedCategoryResolver. Timing scopes share the stopWatch field, and the info logs inside
 * DoFulltextSearch are written only when isInitialized is set.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Nornenia.API;
using Nornenia.Common;
using Nornenia.Unify.Common;
using SearcherType = Nornenia.Unify.Common.Search.SearcherType;
using Nornenia.Unify.CommonItemURI;
using Nornenia.WCF;
using Nornenia; using static Nornenia.NorneniaStopWatch;
using log4net;

namespace Nornenia.Unify.WCF
{
    public partial class SearchManager
    {
        /// <summary>
        /// Maps each hit to a SearchResultItem in two stages. First it reads the hit's hierarchy id
        /// and, if that hierarchy's site type is ExchRepAttachments, fills the item by index type,
        /// adds it, and moves to the next hit. Otherwise, or if that first stage fails, the general
        /// path fills FormatId, title, URI and extra fields. A null result gives an empty list, and
        /// a hit that throws outside the inner try is logged and left out.
        /// </summary>
        public List<SearchResultItem> ConvertSearchResults(
            workplace.searchboxmodule.NorneniaFTSearchService.SearcherSearchResult searchResults)
        {
            List<SearchResultItem> unifySearchResults = new List<SearchResultItem>();
            // A null searchResults skips the loop, so the caller gets an empty list rather than
            // null.
            if (searchResults != null)
            {
                foreach (var hit in searchResults.Hits)
                {
                    // This try wraps one hit at a time, so an exception drops only that hit and
                    // the loop goes on with the rest.
                    try
                    {
                        var unifySearchResult = new SearchResultItem();
                        // Replace changes every "/B2B/" in the breadcrumb, so "/root/B2B/docs"
                        // becomes "/root/docs". A null breadcrumb throws here and the outer catch
                        // drops the hit.
                        unifySearchResult.Breadcrumb = hit.Breadcrumb.Replace("/B2B/", "/");

                        unifySearchResult.Highlight = hit.Highlight;

                        // Failures in the attachment stage land in the catch below and do not drop
                        // the hit. Control falls through to the general path, and fields set
                        // before the failure stay until that path overwrites them.
                        try
                        {
                            string errorMessage;
                            // On success value holds the hierarchy id. On failure errorMessage is
                            // logged in the else branch and the hit goes on to the general path.
                            if (HitConverter.GetValueFromPropertiesNORNENIA<long>(
                                    hit.Fields, Nornenia.Unify.Common.HierarchyElement.ColumnName(ElementField.HierarchyID),
                                    out object value, out errorMessage))
                            {
                                // The id is read as long but narrowed to int; a value beyond the
                                // int range throws OverflowException, which the inner catch logs.
                                var hierarchyID = Convert.ToInt32(value);
                                var hie = HierarchyModule.HierarchyModule.GetServices().GetHierarchy(hierarchyID);

                                // Only this site type takes the attachment path; every other
                                // hierarchy falls through to the general path below.
                                if (hie.siteType == HierarchySiteType.ExchRepAttachments)
                                {
                                    // if the search result is an exchange report attachment then it does not (yet) have a format id it is always a file
                                    unifySearchResult.FormatId = -1;
                                    // The two index-type checks are separate ifs. A hit with
                                    // another index type matches neither, but is still added with
                                    // FormatId -1 and no title or URI.
                                    if (hit.IndexType == workplace.searchboxmodule.NorneniaFTSearchService.NorneniaFtIdxType.IDX_FILE_SYSTEM)
                                    {
                                        // For file-system attachments the title comes from
                                        // DocProps, while the mail branch below reads it from
                                        // Fields.
                                        unifySearchResult.Title = FindPropertyValue<string>(hit.DocProps,
                                            Nornenia.Unify.Common.HierarchyDocument.ColumnName(DocumentField
                                                .DocumentTitle), false);
                                        // File hits carry both the URI and an EID; the mail branch
                                        // builds the ItemURI from the URI alone.
                                        var itemUriExchRep = new ItemURI(hit.Uri, new EID(hit.Eid));
                                        unifySearchResult.ItemUri = itemUriExchRep.ToString();

                                        try
                                        {
                                            // The extension is taken from the title and keeps its
                                            // leading dot, so "report.pdf" gives ".pdf". The
                                            // general path instead reads the FilePostfix property.
                                            unifySearchResult.FileExtension = Path.GetExtension(unifySearchResult.Title);
                                        }
                                        catch (Exception ex)
                                        {
                                            log.Exception(ex,
                                                $"Could not build search result for document. [title: {unifySearchResult.Title.ToStringEx()}]");
                                            // If the title cannot be parsed as a path, the
                                            // extension falls back to the literal "unknown" and
                                            // the hit is still kept.
                                            unifySearchResult.FileExtension = "unknown";
                                        }
                                        
                                        // Attachment file hits get their extra fields from
                                        // BuildMailHitFields, whereas ordinary file hits use
                                        // BuildDocumentHitFields.
                                        unifySearchResult.ExtraFields = HitConverter.BuildMailHitFields(hit);
                                    }

                                    if (hit.IndexType == workplace.searchboxmodule.NorneniaFTSearchService.NorneniaFtIdxType.IDX_MAIL_SYSTEM)
                                    {
                                        unifySearchResult.Title = FindPropertyValue<string>(hit.Fields,
                                            Nornenia.Unify.Common.HierarchyDocument.ColumnName(DocumentField
                                                .DocumentTitle), false);
                                        var itemUriExchRep = new ItemURI(hit.Uri);
                                        unifySearchResult.ItemUri = itemUriExchRep.ToString();
                                        // Exchange report mail hits get a fixed element type,
                                        // while the general path reads it from the hit's
                                        // ElementType field.
                                        unifySearchResult.ElementType = ElementType.ExchangeReportMail;
                                    }

                                    unifySearchResults.Add(unifySearchResult);
                                    // continue skips the general path below, which would otherwise
                                    // overwrite FormatId, title and URI and add the same hit a
                                    // second time.
                                    continue;
                                }
                                
                            }
                            else
                            {
                                log.Error(() => errorMessage);
                            }
                        }
                        catch (Exception ex)
                        {
                            // Covers failures such as a null hierarchy, an int overflow or a
                            // failed URI build. After logging, the hit goes on to the general
                            // path.
                            log.Exception(ex, $"Could not build search result for exchange report. [postfix: -att]");
                        }


                        // The format id is read as int from Fields and replaces any -1 left by a
                        // failed attachment stage.
                        unifySearchResult.FormatId =
                            FindPropertyValueConverted<int>(hit.Fields, HierarchyElement.ColumnName(ElementField.FormatID), true);

                        // File-system hits read their title and file extension from DocProps and
                        // attach their EID to the URI.
                        if (hit.IndexType == workplace.searchboxmodule.NorneniaFTSearchService.NorneniaFtIdxType.IDX_FILE_SYSTEM)
                        {
                            unifySearchResult.Title = FindPropertyValue<string>(hit.DocProps,
                                Nornenia.Unify.Common.HierarchyDocument.ColumnName(DocumentField.DocumentTitle), false);
                            var itemUri = new ItemURI(hit.Uri, new EID(hit.Eid));
                            unifySearchResult.ItemUri = itemUri.ToString();
                            unifySearchResult.FileExtension = FindPropertyValue<string>(hit.DocProps,
                                HierarchyDocument.ColumnName(DocumentField.FilePostfix), false);
                            unifySearchResult.ExtraFields = HitConverter.BuildDocumentHitFields(hit);
                        }

                        // Mail-system hits read their title and element type from Fields and build
                        // the URI without an EID.
                        if (hit.IndexType == workplace.searchboxmodule.NorneniaFTSearchService.NorneniaFtIdxType.IDX_MAIL_SYSTEM)
                        {
                            unifySearchResult.Title = FindPropertyValue<string>(hit.Fields,
                                HierarchyDocument.ColumnName(DocumentField.DocumentTitle), false);
                            var itemUri = new ItemURI(hit.Uri);
                            unifySearchResult.ItemUri = itemUri.ToString();
                            // The element type is read as long and cast straight to ElementType,
                            // so the stored number must match one of the enum values.
                            unifySearchResult.ElementType = (ElementType)FindPropertyValueConverted<long>(hit.Fields, 
 HierarchyElement.ColumnName(ElementField.ElementType), false);
                            unifySearchResult.ExtraFields = HitConverter.BuildElementHitFields(hit);
                        }

                        // Reached for hits of any index type, so a hit matching neither branch is
                        // added with only breadcrumb, highlight and format id set.
                        unifySearchResults.Add(unifySearchResult);
                    }
                    catch (Exception ex)
                    {
                        // The whole hit is written into the log message, so a dropped hit can be
                        // traced afterwards.
                        log.Exception(ex,
                            $"{nameof(SearchManager.ConvertSearchResults)} error on hit: {hit.ToStringEx()}");
                    }
                }
            }

            // Hits keep the service's order, less any that threw.
            return unifySearchResults;
        }

        /// <summary>
        /// Builds six document extra fields in a fixed order (creation time, last write time,
        /// physical size, virtual size, document type, file postfix). Each value is looked up in
        /// filters by its column name with a typed FindPropertyValue call.
        /// </summary>
        private List<SearchResultItemExtraField> BuildDocumentExtraFields(
            List<workplace.searchboxmodule.NorneniaFTSearchService.FTProperty> filters)
        {
            // Each entry sets only DocumentField. The element variant below sets ElementField
            // instead.
            return new List<SearchResultItemExtraField>()
            {
                new SearchResultItemExtraField()
                {
                    DocumentField = DocumentField.CreationTime,
                    Value = FindPropertyValue<DateTime>(filters,
                        Nornenia.Unify.Common.HierarchyDocument.ColumnName(DocumentField.CreationTime), false)
                },
                new SearchResultItemExtraField()
                {
                    DocumentField = DocumentField.LastWriteTime,
                    Value = FindPropertyValue<DateTime>(filters,
                        Nornenia.Unify.Common.HierarchyDocument.ColumnName(DocumentField.LastWriteTime), false)
                },
                new SearchResultItemExtraField()
                {
                    DocumentField = DocumentField.PhysicalSize,
                    Value = FindPropertyValue<double>(filters,
                        Nornenia.Unify.Common.HierarchyDocument.ColumnName(DocumentField.PhysicalSize), false)
                },
                new SearchResultItemExtraField()
                {
                    DocumentField = DocumentField.VirtualSize,
                    Value = FindPropertyValue<double>(filters,
                        Nornenia.Unify.Common.HierarchyDocument.ColumnName(DocumentField.VirtualSize), false)
                },
                new SearchResultItemExtraField()
                {
                    DocumentField = DocumentField.DocumentType,
                    Value = FindPropertyValue<string>(filters,
                        Nornenia.Unify.Common.HierarchyDocument.ColumnName(DocumentField.DocumentType), false)
                },
                new SearchResultItemExtraField()
                {
                    DocumentField = DocumentField.FilePostfix,
                    Value = FindPropertyValue<string>(filters,
                        Nornenia.Unify.Common.HierarchyDocument.ColumnName(DocumentField.FilePostfix), false)
                }
            };
        }

        /// <summary>
        /// Builds six element extra fields in a fixed order (creation time, modification time,
        /// physical and virtual size, title, info). Each value is looked up in filters by its
        /// column name.
        /// </summary>
        private List<SearchResultItemExtraField> BuildElementExtraFields(
            List<workplace.searchboxmodule.NorneniaFTSearchService.FTProperty> filters)
        {
            // Sizes are read as double and times as DateTime, the same as in the document variant.
            return new List<SearchResultItemExtraField>()
            {
                new SearchResultItemExtraField()
                {
                    ElementField = ElementField.CreationTime,
                    Value = FindPropertyValue<DateTime>(filters,
                        Nornenia.Unify.Common.HierarchyElement.ColumnName(ElementField.CreationTime), false)
                },
                new SearchResultItemExtraField()
                {
                    ElementField = ElementField.ModificationTime,
                    Value = FindPropertyValue<DateTime>(filters,
                        Nornenia.Unify.Common.HierarchyElement.ColumnName(ElementField.ModificationTime), false)
                },
                new SearchResultItemExtraField()
                {
                    ElementField = ElementField.ElementPhysicalSize,
                    Value = FindPropertyValue<double>(filters,
                        Nornenia.Unify.Common.HierarchyElement.ColumnName(ElementField.ElementPhysicalSize), false)
                },
                new SearchResultItemExtraField()
                {
                    ElementField = ElementField.ElementVirtualSize,
                    Value = FindPropertyValue<double>(filters,
                        Nornenia.Unify.Common.HierarchyElement.ColumnName(ElementField.ElementVirtualSize), false)
                },
                new SearchResultItemExtraField()
                {
                    ElementField = ElementField.ElementTitle,
                    Value = FindPropertyValue<string>(filters,
                        Nornenia.Unify.Common.HierarchyElement.ColumnName(ElementField.ElementTitle), false)
                },
                new SearchResultItemExtraField()
                {
                    ElementField = ElementField.ElementInfo,
                    Value = FindPropertyValue<string>(filters,
                        Nornenia.Unify.Common.HierarchyElement.ColumnName(ElementField.ElementInfo), false)
                }
            };
        }

        /// <summary>
        /// The switch has only a default case, so every value is cast by its number. The mapping
        /// holds only while both enums give each member the same number.
        /// </summary>
        public workplace.searchboxmodule.NorneniaFTSearchService.SearcherType ConvertSearcherType(SearcherType searcherType)
        {
            switch (searcherType)
            {
                default:
                    return (workplace.searchboxmodule.NorneniaFTSearchService.SearcherType)searcherType;
            }
        }

        /// <summary>
        /// Logs the search term and returns what CachedCategoryResolver gives for this URI.
        /// </summary>
        public List<ContextorResult> GetCategoryContextors(SearchURI searchURI)
        {
            log.Info(() =>
                $"{nameof(GetCategoryContextors)}: {nameof(searchURI.SearchTerm)}: {searchURI.SearchTerm}");
            return CachedCategoryResolver.GetCategoryContextors(searchURI);
        }

        /// <summary>
        /// Logs the request and the resolved result around the lookup in CachedCategoryResolver;
        /// valueType is passed through as given, null included.
        /// </summary>
        public ContextorResult GetCategoryContextor(SearchURI searchURI, string fieldName,
            Common.ValueType? valueType)
        {
            log.Info(() =>
                $"{nameof(GetCategoryContextor)}: {nameof(searchURI.SearchTerm)}: {searchURI.SearchTerm}, {nameof(fieldName)}: {fieldName.ToStringEx()}");
            var res = CachedCategoryResolver.GetCategoryContextor(searchURI, fieldName, valueType);

            log.Info(() =>
                $"{nameof(GetCategoryContextor)}: {nameof(searchURI.SearchTerm)}: {searchURI.SearchTerm}, result: {res.ToStringEx()}");
            return res;
        }

        /// <summary>
        /// Delegates straight to CachedCategoryResolver with no logging.
        /// </summary>
        public List<int> GetElementFormatFilter(SearchURI searchUri)
        {
            return CachedCategoryResolver.GetElementFormatFilter(searchUri);
        }

        /// <summary>
        /// Runs in three timed stages: building filters, calling SearchFulltext, and converting the
        /// hits. It returns a SearchResult whose TotalCount comes from the service and whose
        /// TotalTime spans only the service call stage. If the service reports an error, an empty
        /// result is returned instead.
        /// </summary>
        public SearchResult DoFulltextSearch(SearchURI searchUri, List<SearchParameter> searchParams,
            int page,
            int pageSize)
        {
            using (new NorneniaStopWatch(stopWatch, "DoFulltextSearch"))
            {
                // The proxy is disposed right after the search call.
                workplace.searchboxmodule.NorneniaFTSearchService.NorneniaFTSearchClient norneniaFtSearchClient =
                    ftSearch.NewProxy;
                // This starting value is always replaced, because SearchFulltext assigns its out
                // parameter before the check below reads it.
                var wcfeError =  new workplace.searchboxmodule.NorneniaFTSearchService.FtWcfError();


                // Declared outside the timing scopes so that the filter stage can set it and the
                // service-call stage can read it.
                int userIDbkp;
                List<workplace.searchboxmodule.NorneniaFTSearchService.SearchParam> filters;
                workplace.searchboxmodule.NorneniaFTSearchService.SearcherSearchResult results;
                Stopwatch swTotalTime;

                // Abfrage der Parameter des SearchURI-Objekts und entsprechende Filterbildung
                using (new NorneniaStopWatch(stopWatch, $"DoFulltextSearch.BuildFilters"))
                {
                    // Every info log in this method is written only when isInitialized is set.
                    if (isInitialized)
                    {
                        log.Info($"DoFulltextSearch.BuildFilters");
                    }

                    // The URI's filters are added to the caller's own list, so the caller sees
                    // searchParams grow after the call.
                    searchParams.AddRange(searchUri.GetSearchParameterFilter());

                    if (searchUri.HasAttributes)
                    {
                        // Auflösung der Suchattribute in die entsprechenden Solr- Kategoriefields
                        if (searchUri.SearchContext == DefinedSearchContext.SchemaSearch)
                        {
                            // Schema searches resolve attributes against the Global site type; all
                            // other contexts use the URI's own site type.
                            searchParams.AddRange(this.searchAttributeResolver.ResolveSearchAttributes(
                                searchUri.Attributes, HierarchySiteType.Global));
                        }
                        else
                        {
                            searchParams.AddRange(this.searchAttributeResolver.ResolveSearchAttributes(
                                searchUri.Attributes, searchUri.SiteType));
                        }
                    }

                    // The hierarchy filter is appended after this conversion, so it is never
                    // passed through BuildAllSearchParams.
                    filters = this.BuildAllSearchParams(searchParams);

                    // add hierarchy filter if specified
                    var tmpSiteTypeParam = this.BuildHierarchyParam(searchUri.GetHierarchySiteTypeFilter());
                    // A null parameter means no site-type filter applies, and nothing is added.
                    if (tmpSiteTypeParam != null)
                    {
                        filters.Add(tmpSiteTypeParam);
                    }

                    // hole Nutzer-Id
                    NorneniaUserId userID = norneniaWcf.CurrentNorneniaUser.Id;
                    // Only the numeric value of the user id is kept for the service call.
                    userIDbkp = userID.Value;
                    if (isInitialized)
                    {
                        log.Info($"DoFulltextSearch.after BuildFilters");
                    }                
                } 
                using (new NorneniaStopWatch(stopWatch, $"DoFulltextSearch.norneniaFtSearchClient.SearchFulltext"))
                {
                    if (isInitialized)
                    {
                        log.Info($"DoFulltextSearch.norneniaFtSearchClient.SearchFulltext");
                    }

                    // Started after filter building, so TotalTime leaves out that stage as well as
                    // the conversion.
                    swTotalTime = Stopwatch.StartNew();
                    // Applies the URI's wildcard setting; the default addWildchard is true.
                    var searchTerm = BuildSearchTerm(searchUri, searchUri.SearchTerm);
                    try
                    {
                        // The finally disposes the proxy whether the call returns or throws, and
                        // an exception from the call still propagates to the caller.
                        results = norneniaFtSearchClient.SearchFulltext(searchTerm, filters,
                            userIDbkp,
                            page, CreateSearchOptions(pageSize, searchUri.SortByMailField,
                                searchUri.SortDescending), out wcfeError);
                    }
                    finally
                    {
                        ((IDisposable)norneniaFtSearchClient).Dispose();
                    }

                    // Returns before swTotalTime.Stop, with an empty item list, a TotalCount of 0
                    // and a fixed TotalTime of 3333.
                    if (wcfeError != null)
                    {
                        log.Error(() => $"DoFulltextSearch norneniaFtSearchClient.SearchFulltext error: {wcfeError}");

                        var err = new SearchResult()
                        {
                            Items = new List<SearchResultItem>(),
                            TotalCount = 0,
                            TotalTime = 3333
                        };
                        return err;
                    }

                    // Stopped only on success, so ElapsedMilliseconds below covers just term
                    // building and the service call.
                    swTotalTime.Stop();
                    if (isInitialized)
                    {
                        log.Info($"DoFulltextSearch after Call Webservice");
                    }
                }

                using (new NorneniaStopWatch(stopWatch, $"DoFulltextSearch ConvertSearchResults"))
                {
                    if (isInitialized)
                    {
                        log.Info($"DoFulltextSearch ConvertSearchResults");
                    }

                    // A null results would give an empty list here, but the TotalCount read below
                    // would then throw.
                    var hits = ConvertSearchResults(results);

                    // Items goes through elementFormatManager before the DTO is returned.
                    var dto = new SearchResult()
                    {
                        Items = elementFormatManager.ApplySearchResultFields(hits),
                        TotalCount = results.TotalCount,
                        TotalTime = swTotalTime.ElapsedMilliseconds
                    };
                        
                    if (isInitialized)
                    {
                        log.Info($"DoFulltextSearch ConvertSearchResults after");
                    }

                    return dto;
                }
            }
        }

        /// <summary>
        /// Looks up documents by hash within one site type. excludeUniqueHash picks the "different
        /// version" search over the "same version" search, and both use the same options and filter
        /// list. The proxy is disposed by the using block.
        /// </summary>
        public SearchResult SearchByHash(string unqiueHash, string versionIndependentHash, bool excludeUniqueHash, int page, int pageSize, HierarchySiteType siteType)
        {
            using (new NorneniaStopWatch(stopWatch, $"SearchByHash"))
            {

                using (var norneniaFtSearchClient = ftSearch.NewProxy)
                {
                    // Never stopped, so TotalTime below also covers conversion and
                    // ApplySearchResultFields, unlike DoFulltextSearch.
                    Stopwatch swTotalTime = Stopwatch.StartNew();
                    var userId = this.norneniaWcf.CurrentNorneniaUser.Id.Value;

                    workplace.searchboxmodule.NorneniaFTSearchService.SearcherSearchResult results;
                    workplace.searchboxmodule.NorneniaFTSearchService.FtWcfError wcfeError =
                        new workplace.searchboxmodule.NorneniaFTSearchService.FtWcfError();

                    // Uses the default sort with no mail field, ascending.
                    var searchOptions = CreateSearchOptions(pageSize, MailField.None, false);

                    var searchParamFilterDocument = new List<workplace.searchboxmodule.NorneniaFTSearchService.SearchParam>();

                    // siteType is wrapped as a nullable so the same BuildHierarchyParam serves
                    // here and in the URI-based searches. A null return adds no filter.
                    var siteTypeFilter = BuildHierarchyParam(new HierarchySiteType?(siteType));
                    if (siteTypeFilter != null)
                    {
                        searchParamFilterDocument.Add(siteTypeFilter);
                    }

                    using (new NorneniaStopWatch(stopWatch, $"SearchByHash SearchDocument"))
                    {
                        // True means "different version" and false means "same version". Both
                        // calls take the same two hashes, user, page, options and filter list.
                        if (excludeUniqueHash)
                        {
                            results = norneniaFtSearchClient.SearchDocumentDifferentVersion(
                                unqiueHash,
                                versionIndependentHash,
                                userId,
                                page,
                                searchOptions,
                                searchParamFilterDocument,
                                out wcfeError);
                        }
                        else
                        {
                            results = norneniaFtSearchClient.SearchDocumentSameVersion(
                                unqiueHash,
                                versionIndependentHash,
                                userId,
                                page,
                                searchOptions,
                                searchParamFilterDocument,
                                out wcfeError);
                        }
                    }

                    using (new NorneniaStopWatch(stopWatch, $"SearchByHash ConvertSearchResults"))
                    {
                        // wcfeError is not read after the call, so results are converted whatever
                        // the service reports.
                        var hits = ConvertSearchResults(results);

                        // The initializer runs in order, so TotalTime is read after Items has been
                        // built.
                        var dto = new SearchResult()
                        {
                            Items = elementFormatManager.ApplySearchResultFields(hits),
                            TotalCount = results.TotalCount,
                            TotalTime = swTotalTime.ElapsedMilliseconds
                        };

                        return dto;
                    }
                }
            } // using
        }

        /// <summary>
        /// Turns a null or whitespace term into "" and then appends AStarStr when the URI asks for
        /// wildcards and addWildchard is true. For example, "invoice" with UseWildCard on becomes
        /// "invoice" + AStarStr, and a blank term becomes AStarStr alone.
        /// </summary>
        private string BuildSearchTerm(SearchURI searchURI, string searchTerm, bool addWildchard = true)
        {
            if (searchTerm == null || String.IsNullOrWhiteSpace(searchTerm))
            {
                searchTerm = "";
            }

            // Both flags must be true. DoFulltextSearchAsYouType passes false, so its term never
            // gets the suffix.
            if (searchURI.UseWildCard && addWildchard)
            {
                searchTerm = searchTerm + AStarStr;
            }

            return searchTerm;
        }

        /// <summary>
        /// Same blank-to-empty rule as BuildSearchTerm, without the wildcard step; any other term
        /// comes back unchanged.
        /// </summary>
        private string NormalizeSearchTerm(string searchTerm)
        {
            if (searchTerm == null || String.IsNullOrWhiteSpace(searchTerm))
            {
                searchTerm = "";
            }

            return searchTerm;
        }

        /// <summary>
        /// Führt die Suche nach Ähnlichem Wort durch.
        /// </summary>
        public List<SearchSuggestion> DoFulltextDidYouMeanSearch(string searchTerm)
        {
            // Sends the raw term, unnormalized and without a wildcard, to DidYouMeanSearch, then
            // returns at most five suggestions. The proxy is disposed in finally even if the call
            // throws.
            List<SearchSuggestion> suggestionRefs = new List<SearchSuggestion>();
            workplace.searchboxmodule.NorneniaFTSearchService.NorneniaFTSearchClient norneniaFtSearchClient =
                ftSearch.NewProxy;

            var searchTermRes = searchTerm;

            NorneniaUserId userID = norneniaWcf.CurrentNorneniaUser.Id;
            try
            {
                // Five is both the requested page size and the Take limit below, so at most five
                // suggestions come back even if the service returns more.
                var suggestions = norneniaFtSearchClient.DidYouMeanSearch(searchTermRes, (int)userID.Value,
                    CreateSearchOptions(5, MailField.None, false));
                foreach (var suggestion in suggestions.Take(5))
                {
                    suggestionRefs.Add(ToSearchSuggestion(suggestion));
                }
            }
            finally
            {
                ((IDisposable)norneniaFtSearchClient).Dispose();
            }

            return suggestionRefs;
        }

        /// <summary>
        /// Führt die Suggestion mithilfe der Field-Filter durch
        /// </summary>
        public List<SearchSuggestion> DoFulltextSearchAsYouType(SearchURI searchURI,
            List<SearchParameter> searchParams)
        {
            // Builds filters the same way as DoFulltextSearch, but always resolves attributes
            // against the Global site type. It searches on the word at the caret without a
            // wildcard and returns at most five suggestions.
            List<SearchSuggestion> suggestionRefs = new List<SearchSuggestion>();
            workplace.searchboxmodule.NorneniaFTSearchService.NorneniaFTSearchClient norneniaFtSearchClient =
                ftSearch.NewProxy;

            // Abfrage der Parameter des SearchURI-Objekts und entsprechende Filterbildung

            searchParams.AddRange(searchURI.GetSearchParameterFilter());

            if (searchURI.HasAttributes)
            {
                // Auflösung der Suchattribute in die entsprechenden Solr- Kategoriefields
                searchParams.AddRange(this.searchAttributeResolver.ResolveSearchAttributes(searchURI.Attributes,
                    HierarchySiteType.Global));
            }

            // The hierarchy site-type filter is appended after this conversion, in the same order
            // as DoFulltextSearch.
            List<workplace.searchboxmodule.NorneniaFTSearchService.SearchParam> filters =
                this.BuildAllSearchParams(searchParams);

            var siteTypeFilter = BuildHierarchyParam(searchURI.GetHierarchySiteTypeFilter());
            if (siteTypeFilter != null)
            {
                filters.Add(siteTypeFilter);
            }

            // Uses WordAtCaret instead of SearchTerm, and false turns off the wildcard suffix.
            var searchTermRes = BuildSearchTerm(searchURI, searchURI.WordAtCaret, false);
            try
            {
                // The proxy is disposed in the finally below once the suggestions have been read
                // or the call has thrown.
                foreach (var suggestion in norneniaFtSearchClient.SearchAsYouType(searchTermRes, filters,
                             (int)this.norneniaWcf.CurrentNorneniaUser.Id.Value,
                             CreateSearchOptions(5, searchURI.SortByMailField, searchURI.SortDescending)).Take(5))
                {
                    suggestionRefs.Add(ToSearchSuggestion(suggestion));
                }
            }
            finally
            {
                ((IDisposable)norneniaFtSearchClient).Dispose();
            }

            return suggestionRefs;
        }
    }
}
