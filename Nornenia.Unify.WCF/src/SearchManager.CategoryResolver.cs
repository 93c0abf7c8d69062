/*
 * Turns search attributes into lists of SearchParameter filters and builds per-category value
 * counts (contextors) for a search. Category lookups read the shared categoryFieldMaps list under
 * cacheLock. For mail or any-site searches, filters on the default mail view fields are added as
 * well. GetCategoryContextors gets format ids from GetCategoryIds, then runs SearchCategoryFields
 * for each non-list category, merges values that are equal and keeps the highest counts.
 * CollectFormatIds strips the attributes from a clone of the search and gathers the distinct
 * format ids of the items an element-filtered fulltext search returns.
 */
using inPoint.Web.Secure;
using Newtonsoft.Json;
using Nornenia.Archive.API;
using Nornenia.Archive.Common;
using Nornenia.Common;
using Nornenia.Unify.Common;
using Nornenia.Unify.CommonItemURI;
using ItemURI = Nornenia.API.ItemURI;
using Newtonsoft.Json.Linq;
using Nornenia.WCF;
using Nornenia; using static Nornenia.NorneniaStopWatch;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using log4net;

namespace Nornenia.Unify.WCF
{
    public partial class SearchManager
    {
        public partial class CategoryResolver
        {
            /// <summary>
            /// Collects the distinct format ids of the elements matched by the search once all of
            /// its attributes are removed.
            /// </summary>
            private List<int> CollectFormatIds(SearchURI searchUri)
            {
                logger.Debug(() => Extensions.Type.FullName);

                var elFormatFilter = new List<int>();
                // Get element format ids for the subtyped documents
                var documentFilter = SearchParameter.CreateElementFilter();
                var documentFilterList = new List<SearchParameter>();
                documentFilterList.Add(documentFilter);
                logger.Debug(() => "Document filter created");
                logger.Debug(() => "Cloning search URI");
                // Attributes are removed from the value returned by Clone below, not from
                // searchUri itself.
                var tempSearchUri = searchUri.Clone(ResourceStrings.NorneniaWcfAccessor.GetContext(searchManager.NorneniaWcf).ServerSettings);
                logger.Debug(() => "Search URI");
                logger.Debug(() => "Removing attributes");

                // ToList takes a snapshot, so RemoveAttribute does not change the collection while
                // it is being enumerated.
                foreach (var attr in tempSearchUri.Attributes.ToList())
                {
                    logger.Debug(() => "Attribute to remove");
                    var res = tempSearchUri.RemoveAttribute(attr);
                    logger.Debug(() => "Attribute removed");
                }

                logger.Debug(() => "all parameters");
                logger.Debug(() => "fulltext search result items");
                // The arguments 0 and 100 bound the search, and only items in the returned result
                // add format ids.
                var result = searchManager.DoFulltextSearch(tempSearchUri, documentFilterList, 0, 100);
                logger.Debug(() => "Collecting element format ids");
                foreach (var item in result.Items)
                {
                    // Keeps ids distinct in first-seen order: format ids 7, 3, 7 give [7, 3].
                    if (!elFormatFilter.Contains(item.FormatId))
                    {
                        elFormatFilter.Add(item.FormatId);
                    }
                }

                logger.Debug(() => "Element formatIds collected");
                return elFormatFilter;
            }

            /// <summary>
            /// Only finds maps already in categoryFieldMaps, because no EnsureCategoryFieldMap call
            /// is made here. Returns an empty list when no map matches and the site is not Mail or
            /// Any.
            /// </summary>
            public List<SearchParameter> ResolveCategorySearchAttribute(SearchAttribute attribute, HierarchySiteType hierarchySite)
            {
                var searchParameters = new List<SearchParameter>();
                CategoryFieldMap map;
                // The lock covers only the lookup, and the map found is used after the lock is
                // released.
                lock (cacheLock)
                {
                    map = categoryFieldMaps.FirstOrDefault(m => m.Category == attribute.Name);
                }
                if (map != null)
                {
                    searchParameters.AddRange(map.CreateFilter(attribute, hierarchySite));
                }
                if (hierarchySite == HierarchySiteType.Any || hierarchySite == HierarchySiteType.Mail)
                {

                    // Only mail fields whose Category equals the attribute name get a filter.
                    foreach (MailFieldViewSettings mailFieldViewSettings in MailFieldViewSettings.GetDefaultMailViewSettings().Where(mf => mf.Category == attribute.Name))
                    {
                        searchParameters.Add(SearchParameter.CreateFilterMailFieldValue(mailFieldViewSettings.Field, attribute, null));
                    }
                }
                return searchParameters;
            }

            /// <summary>
            /// Returns an empty list, without mail field filters either, when
            /// EnsureCategoryFieldMap returns false.
            /// </summary>
            public List<SearchParameter> ResolveSearchFormAttribute(SearchAttribute attribute, HierarchySiteType hierarchySite)
            {
                var searchParameters = new List<SearchParameter>();
                if (!EnsureCategoryFieldMap(attribute.Name))
                {
                    return searchParameters;
                }
                CategoryFieldMap map;
                lock (cacheLock)
                {
                    map = categoryFieldMaps.FirstOrDefault(m => m.Category == attribute.Name);
                }
                if (map != null)
                {
                    searchParameters.AddRange(map.CreateFilter(attribute, hierarchySite));
                }

                if (hierarchySite == HierarchySiteType.Mail || hierarchySite == HierarchySiteType.Any)
                {
                    // Chosen by IsCategory rather than by name, so every category mail field gets
                    // a filter built from this attribute.
                    foreach (var mailFieldViewSettings in MailFieldViewSettings.GetDefaultMailViewSettings().Where(mf => mf.IsCategory))
                    {
                        searchParameters.Add(SearchParameter.CreateFilterMailFieldValue(mailFieldViewSettings.Field, attribute, null));
                    }
                }
                return searchParameters;
            }

            public List<int> GetElementFormatFilter(SearchURI searchURI)
            {
                // Passes the call straight through to GetCategoryIds.
                return GetCategoryIds(searchURI);
            }

            /// <summary>
            /// Returns one ContextorResult for each non-list category, each holding that category's
            /// most frequent values.
            /// </summary>
            public List<ContextorResult> GetCategoryContextors(SearchURI searchURI)
            {
                // The stopwatch is disposed at the end of the using block, so it spans the whole
                // method.
                using (new NorneniaStopWatch(stopWatchLog, ResourceStrings.StringLookup.GetString(91156)))
                {

                    logger.Debug(() => Extensions.Type.FullName);

                    var result = new List<ContextorResult>();
                    var searchParameters = new List<SearchParameter>();
                    HierarchySiteType? site = null;
                    logger.Debug(() => "---1");
                    // A Hierarchy search adds a selected-element parameter, and a Category search
                    // restricts by site. Any other context does neither, so site stays null.
                    if (searchURI.SearchContext == DefinedSearchContext.Hierarchy)
                    {
                        logger.Debug(() => "---2");
                        searchParameters.Add(CreateSelectedElementParameter(searchURI));
                    }
                    else if (searchURI.SearchContext == DefinedSearchContext.Category)
                    {
                        logger.Debug(() => "---3");
                        site = searchURI.SiteType;
                    }
                    logger.Debug(() => "---4");
                    var elFormatIds = GetCategoryIds(searchURI);
                    logger.Debug(() => elFormatIds.StringifyAll());

                    List<string> items;
                    // Copies the category names under the lock, so the searches in the loop below
                    // run without holding cacheLock.
                    lock (cacheLock)
                    {
                        var selectedElementItemUri = new ItemURI(searchURI.SelectedElementItemURI);
                        items = categoryFieldMaps.Where(category => !category.IsListCategory)
                            .Select(category => category.Category).ToList();
                    }
                    foreach (var categoryName in items)
                    {
                        logger.Debug(() => "Category name: " + categoryName);
                        var countResult = new ContextorResult();
                        var contextors = SearchCategoryFields(categoryName, searchURI, searchParameters, site, elFormatIds, null);
                        countResult.Category = categoryName;
                        countResult.Values = new List<SearchContextorResultValueViewModel>();
                        foreach (var list in contextors)
                        {
                            foreach (var searchContextorResult in list)
                            {
                                foreach (var value in searchContextorResult.ContextorValues)
                                {
                                    // Merges equal values across all result lists: "A" with count
                                    // 3 and then "A" with count 2 give one entry "A" with count 5.
                                    var contextorValue = countResult.Values.FirstOrDefault(z => z.Value == value.Value);
                                    if (contextorValue == null)
                                    {
                                        countResult.Values.Add(new SearchContextorResultValueViewModel(value, categoryName));
                                    }
                                    else
                                    {
                                        contextorValue.Count += value.Count;
                                    }
                                }
                            }
                        }

                        // Sorts by count in descending order and keeps the number of values set by
                        // the contextor maximum setting, passing 5 as its default. With counts 9,
                        // 4, 12, 1, 7, 3 and a limit of 5, the counts 12, 9, 7, 4, 3 are kept.
                        // OrderByDescending is stable, so values with equal counts keep the order
                        // in which they were added.
                        countResult.Values = countResult.Values
                                               .OrderByDescending(m => m.Count)
                                               .Take(UnifyWcf.GetSettingsProvider(searchManager.NorneniaWcf, 1).Convert<int>(SettingsName.CONTEXTOR_MAXIMUM_DISPLAYED_VALUES, 5))
                                               .ToList();
                        logger.Debug(() => countResult.StringifyAll());
                        result.Add(countResult);
                    }
                    return result;
                }
            }
        }
    }
}
