/*
 * Handles the search-term side of SearchManager: ontology suggestions and contextor queries
 * through a full-text search proxy, and recent and favorite search terms stored as element links
 * of the current user. Both remote searches build their filters with BuildAllSearchParams, add a
 * hierarchy parameter when one is produced, pass the current user's id, and convert the service
 * types into the Unify result types. Recent terms are written as SavedSearch links and favorites
 * as links of the default LinkType value; both readers filter and sort the user's whole link list.
 * The nested CategoryResolver keeps a list of category field maps guarded by a lock, seeds it from
 * the categories-fulltext setting, adds entries on demand, and resolves category ids by running
 * ContextorSearch with an empty term.
 */
using Nornenia.Archive.API;
using Nornenia.Unify.Common;
using Nornenia.WCF;
using Nornenia; using static Nornenia.NorneniaStopWatch;
using System;
using System.Collections.Generic;
using System.Linq;
using workplace.searchboxmodule.NorneniaFTSearchService;
using workplace.server;
using workplace.server.docdeskmodule;

namespace Nornenia.Unify.WCF
{
    public partial class SearchManager
    {
        /// <summary>
        /// Suggests terms for the single word at the caret. The caller's searchParams list is
        /// extended in place with the URI's filter parameters, so the caller sees those additions
        /// after the call returns.
        /// </summary>
        public List<SearchSuggestion> OntologySearch(SearchURI searchURI, List<SearchParameter> searchParams)
        {
            List<string> words = new List<string>();
            words.Add(searchURI.WordAtCaret);
            List<SearchSuggestion> suggestions = new List<SearchSuggestion>();
            // The using declaration disposes the proxy when the method exits, including when the
            // remote call throws.
            using var proxy = ftSearch.NewProxy;
            searchParams.AddRange(searchURI.GetSearchParameterFilter());
            var ftSearchParams = BuildAllSearchParams(searchParams);
            // A null hierarchy parameter means no site-type restriction, so nothing is added to
            // the parameters.
            var hierarchyParam = BuildHierarchyParam(searchURI.GetHierarchySiteTypeFilter());
            if (hierarchyParam != null)
            {
                ftSearchParams.Add(hierarchyParam);
            }

            var ftSuggestions = proxy.OntologySearch(words,
                                                     ftSearchParams,
                                                     norneniaWcf.CurrentNorneniaUser.Id.Value,
                                                     CreateSearchOptions(-1, default(MailField), false));
            // A null reply from the service yields an empty list, not null.
            if (ftSuggestions != null)
            {
                foreach (var ftSuggestion in ftSuggestions)
                {
                    suggestions.Add(ToSearchSuggestion(ftSuggestion));
                }
            }
            return suggestions;
        }

        /// <summary>
        /// Runs a contextor query over the requested property columns and returns one
        /// SearchContextorResult per field name. Any exception from the remote call is logged and
        /// produces an empty list, so callers cannot tell a failure from a search with no hits.
        /// </summary>
        public List<SearchContextorResult> ContextorSearch(string term, List<SearchParameter> searchParams, List<ContextorPropertyDescriptor> propertyNames, int pageSize, HierarchySiteType? siteType, int maxResults)
        {
            var proxy = ftSearch.NewProxy;
            var searchOptions = new NorneniaFTSearchSearchOptions
            {
                PageSize = pageSize,
                HierarchyId = -1,
                SearchInMultipleContents = true,
                IncludeDeleted = false,
                SearchType = SearcherType.Contextor
            };
            var ftSearchParams = BuildAllSearchParams(searchParams);
            var columns = GetAllDescriptorColumns(propertyNames);
            var hierarchyParam = BuildHierarchyParam(siteType);
            if (hierarchyParam != null)
            {
                ftSearchParams.Add(hierarchyParam);
            }

            term = SanitizeQuery(term);
            // Starts as an empty dictionary so that a failed call still converts to an empty list.
            Dictionary<string, List<ContextorValue>> contextorResults = new Dictionary<string, List<ContextorValue>>();
            try
            {
                // The proxy is created before the try block but is only disposed by this using
                // statement, which disposes it whether or not the call throws.
                using (proxy) contextorResults = proxy.ContextorSearchAny(term, ftSearchParams, columns, norneniaWcf.CurrentNorneniaUser.Id.Value, searchOptions, maxResults);
            }
            catch (Exception ex)
            {
                log.MyError("error in ContextorSearch", ex, "ContextorSearch");
            }
            return ConvertContextorResults(contextorResults);
        }

        /// <summary>
        /// Returns at most count saved-search links, newest first by creation time. A count of zero
        /// or less gives an empty list, because Take yields nothing for such values. A null or
        /// empty link list also gives an empty list.
        /// </summary>
        public List<RecentSearchItem> GetRecentSearchTerms(int count)
        {
            List<RecentSearchItem> recentSearches = new List<RecentSearchItem>();
            var links = norneniaWcf.UserGetElementLinks();
            if (links != null && links.Count > 0)
            {
                recentSearches = links.Where(link => IsSavedSearchLink(link))
                                      .Select(link => ToRecentSearchItem(link))
                                      .OrderByDescending(item => GetCreatedOn(item))
                                      .Take(count)
                                      .ToList();
            }
            return recentSearches;
        }

        /// <summary>
        /// Returns favorite links sorted by name. A null, zero or negative count returns all of
        /// them. A positive count keeps the first count entries after sorting; for example, a count
        /// of 3 over favorites named C, A, B, D returns A, B, C.
        /// </summary>
        public List<FavoriteSearchItem> GetFavoriteSearchTerms(int? count = null)
        {
            List<FavoriteSearchItem> favorites = new List<FavoriteSearchItem>();
            var links = norneniaWcf.UserGetElementLinks();
            if (links != null && links.Count > 0)
            {
                favorites = links.Where(link => IsValidUrlLink(link))
                                 .Select(link => ToFavoriteSearchItem(link))
                                 .OrderBy(item => GetFavoriteName(item))
                                 .ToList();
                if (count.HasValue && count.Value > 0)
                {
                    favorites = favorites.Take(count.Value).ToList();
                }
            }
            return favorites;
        }

        /// <summary>
        /// Builds one result per dictionary key, with FieldName set to the key and each value's
        /// Count, ExtensionData and Value copied over. The output order follows the dictionary's
        /// enumeration order, which Dictionary does not guarantee.
        /// </summary>
        private List<SearchContextorResult> ConvertContextorResults(Dictionary<string, List<ContextorValue>> contextorResults)
        {
            List<SearchContextorResult> results = new List<SearchContextorResult>();
            foreach (var fieldName in contextorResults.Keys)
            {
                var values = contextorResults[fieldName];
                SearchContextorResult result = new SearchContextorResult();
                result.FieldName = fieldName;
                result.ContextorValues = new List<SearchContextorResultValues>();
                foreach (var value in values)
                {
                    SearchContextorResultValues resultValue = new SearchContextorResultValues();
                    resultValue.Count = value.Count;
                    resultValue.ExtensionData = value.ExtensionData;
                    resultValue.Value = value.Value;
                    result.ContextorValues.Add(resultValue);
                }
                results.Add(result);
            }
            return results;
        }

        /// <summary>
        /// Maps each service contextor one to one to the client type and converts its property
        /// through ConvertFulltextProperty. A null list throws when it is enumerated.
        /// </summary>
        private List<SearchContextor> ConvertContextors(List<SearcherContextor> contextors)
        {
            List<SearchContextor> results = new List<SearchContextor>();
            foreach (var contextor in contextors)
            {
                SearchContextor result = new SearchContextor
                {
                    CountField = contextor.Count,
                    extensionDataField = contextor.ExtensionData,
                    PropertyField = ConvertFulltextProperty(contextor.Property),
                    PropertyStringValueField = contextor.PropertyStringValue
                };
                results.Add(result);
            }
            return results;
        }

        /// <summary>
        /// Copies the shown FTProperty members into the matching FulltextProperty fields. A null
        /// property throws NullReferenceException on the first read.
        /// </summary>
        private FulltextProperty ConvertFulltextProperty(FTProperty property)
        {
            FulltextProperty result = new FulltextProperty();
            result.AsStringField = property.AsString;
            result.DataTypeField = property.DataType;
            result.ExcludeGlobalSearchField = property.ExcludeGlobalSearch;
            result.extensionDataField = property.ExtensionData;
            result.NameField = property.Name;
            result.TokenizeField = property.Tokenize;
            result.ValueField = property.Value;
            return result;
        }

        public void SaveSearchTermAsRecent(string term)
        {
            // Stores the term as a user link named RecentSearch with type SavedSearch.
            // GetRecentSearchTerms reads recent searches back from the same user link list.
            norneniaWcf.UserAddElementLink(term, "RecentSearch", Nornenia.Archive.API.LinkType.SavedSearch);
        }

        public void SaveSearchTermAsFavorite(string term, string name)
        {
            // Favorites store the user-supplied display name with the enum's default (zero)
            // LinkType value. Recent terms use SavedSearch instead.
            norneniaWcf.UserAddElementLink(term, name, default(Nornenia.Archive.API.LinkType));
        }

        public void RemoveSearchTermFromFavorites(int linkId)
        {
            // Removes the link by id only. Nothing here restricts the removal to links that were
            // saved as favorites.
            norneniaWcf.UserRemoveElementLink(linkId);
        }

        public partial class CategoryResolver
        {
            private ElementFormatManager elementFormatManager;
            private SearchManager searchManager;
            /// <summary>
            /// Holds category field maps that are looked up by category name. The constructor
            /// builds the list, and EnsureCategoryFieldMap later reads and appends to it inside
            /// cacheLock sections.
            /// </summary>
            private List<CategoryFieldMap> categoryFieldMaps;
            private static readonly log4net.ILog logger = log4net.LogManager.GetLogger("NorneniaWcf");
            private static readonly NorneniaStopWatch.SwLog stopWatchLog = new NorneniaStopWatch.SwLog("NorneniaWcf");
            private readonly object cacheLock = new object();

            /// <summary>
            /// Maps each Unify value type to the field types it can match. ValueTypeInt and
            /// ValueTypeInteger both map to TypeEnum.Int, and each list holds a single entry.
            /// </summary>
            public static readonly Dictionary<Nornenia.Unify.Common.ValueType, List<TypeEnum>> ValueTypeToFieldTypeMap = new Dictionary<Nornenia.Unify.Common.ValueType, List<TypeEnum>>
            {
                //int
                {Nornenia.Unify.Common.ValueType.ValueTypeInt, new List<TypeEnum>{TypeEnum.Int}},
                //logn/%integer
                {Nornenia.Unify.Common.ValueType.ValueTypeInteger, new List<TypeEnum>{TypeEnum.Int}},
                //string/%string
                {Nornenia.Unify.Common.ValueType.ValueTypeString, new List<TypeEnum>{TypeEnum.String}},
                //email
                {Nornenia.Unify.Common.ValueType.ValueTypeEmail, new List<TypeEnum>{TypeEnum.Email}},
                //date
                {Nornenia.Unify.Common.ValueType.ValueTypeDate, new List<TypeEnum>{TypeEnum.Date}},
                //datetime
                {Nornenia.Unify.Common.ValueType.ValueTypeDateTime, new List<TypeEnum>{TypeEnum.DateTime}}
            };

            /// <summary>
            /// Loads the element formats once, passing the same argument 1 that
            /// EnsureCategoryFieldMap uses, and seeds categoryFieldMaps from the server setting
            /// before logging the resulting count.
            /// </summary>
            public CategoryResolver(ElementFormatManager elementFormatManager, SearchManager searchManager)
            {
                logger.Info(() => "constructor CategoryResolver");
                this.elementFormatManager = elementFormatManager;
                this.searchManager = searchManager;
                var elementFormats = this.elementFormatManager.GetAllElementFormats(1);
                logger.Debug(() => "got " + elementFormats.Count + " " + nameof(elementFormats));
                categoryFieldMaps = BuildCategoryFieldMaps(elementFormats);
                logger.Info(DescribeFieldMapCount);
            }
            /// <summary>
            /// the mail fields are not part of the form but they need to be resolvable
            /// </summary>
            private bool EnsureCategoryFieldMap(string categoryName)
            {
                // Returns true when the category is already mapped, is a default mail field, or
                // can be built from the form definitions. Only the form case adds a new map, so
                // mail-field names are accepted every time without ever being cached.
                CategoryFieldMap mapping = null;
                lock (cacheLock) { mapping = categoryFieldMaps.FirstOrDefault(m => m.Category == categoryName); }
                if (mapping == null) //not found -> add
                {
                    //are the fields from the MailSettings
                    if (MailFieldViewSettings.GetDefaultMailViewSettings().Any(settings => settings.TechnicalName == categoryName))
                    {
                        return true; //maybe the caller than searches again
                    }
                    // On each miss the formats are fetched again instead of reusing the
                    // constructor's list. A map with no field descriptions is discarded, so an
                    // unknown name is rebuilt and rejected again on every call.
                    var elementFormats = elementFormatManager.GetAllElementFormats(1);
                    var formCategory = new CategoryFieldMap(searchManager, categoryName, elementFormats, CategoryFieldMapType.FormField);
                    if (formCategory.FieldDescriptions.Count > 0)
                    {
                        lock (cacheLock)
                        {
                            categoryFieldMaps.Add(formCategory);
                        }
                        return true;
                    }
                    logger.Debug(() => "could not find Category '" + categoryName + "'");
                    return false;
                }
                return true;
            }

            /// <summary>
            /// Creates one ServerSetting map for each non-null entry that ExtractFromCommaSeperated
            /// returns from the CategoriesFulltext setting. If that call returns null, the list
            /// starts empty and categories are only added later by EnsureCategoryFieldMap.
            /// </summary>
            private List<CategoryFieldMap> BuildCategoryFieldMaps(List<ElementFormat> elementFormats)
            {
                logger.Debug(() => "start FormElementFieldMappings()");
                List<CategoryFieldMap> categories = new List<CategoryFieldMap>();
                //create Customer Setting: NORNENIA.UNIFY.COMMON.CATEGORIESFULLTEXT
                var serverSettings = searchManager.NorneniaWcf.ServerSettings;
                var settingsCategoriesFulltext = UnifyWcf.GetSettingsProvider(searchManager.NorneniaWcf, 1)[Nornenia.Unify.Common.SettingsName.CategoriesFulltext];

                var serverCategoryFulltextFormDescriptors = Nornenia.Unify.Common.Extensions.ExtractFromCommaSeperated(settingsCategoriesFulltext);
                if (serverCategoryFulltextFormDescriptors != null)
                {
                    logger.Debug(() => "found Customer Setting categories");
                    foreach (var formDescriptor in serverCategoryFulltextFormDescriptors)
                    {
                        if (formDescriptor != null)
                        {
                            categories.Add(new CategoryFieldMap(searchManager, formDescriptor, elementFormats, CategoryFieldMapType.ServerSetting));
                        }
                    }
                }

                logger.Debug("end FormElementFieldMappings()");

                return categories;
            }

            /// <summary>
            /// Collects the ids of categories that have elements in the current search context. It
            /// does this by asking ContextorSearch, with an empty term, for the values of the form
            /// descriptor id field and the form identity field.
            /// </summary>
            private List<int> GetCategoryIds(SearchURI searchUri)
            {
                var searchparams = new List<SearchParameter>();
                HierarchySiteType? siteType = default(HierarchySiteType?);
                searchparams.Add(SearchParameter.CreateElementFilter());
                // The element filter always applies. CaseInSearch adds the selected element,
                // SiteSearch restricts by site type, and any other context uses neither
                // restriction.
                if (searchUri.SearchContext == DefinedSearchContext.CaseInSearch)
                {
                    //handle element case search
                    searchparams.Add(CreateSelectedElementParameter(searchUri));
                }
                else if (searchUri.SearchContext == DefinedSearchContext.SiteSearch)
                {
                    //handle site case search
                    siteType = searchUri.SiteType;
                }

                //search for matching contextor properties
                List<int> matchingCategories = new List<int>();
                List<SearchContextorResult> result = new List<SearchContextorResult>();
                string category = Nornenia.Unify.Common.Constants.FormIdentityPropertyName;
                List<ContextorPropertyDescriptor> contextorProperties = new List<ContextorPropertyDescriptor>
                {
                    new ContextorPropertyDescriptor
                    {
                        FieldName = Nornenia.Unify.Common.ElementSearchDescriptor._FormElementSearchDescriptorIdFieldName,
                        UseLevelLookup = true
                    },
                    new ContextorPropertyDescriptor
                    {
                        FieldName = category
                    }
                };
                // Page size and result limit are both 100, and the empty term is sanitized and
                // sent as the query text. Any failure inside ContextorSearch arrives here as an
                // empty result, which makes this method return no ids.
                result = searchManager.ContextorSearch("",
                                                      searchparams,
                                                      contextorProperties,
                                                      100,
                                                      siteType,
                                                      100);
                //filter duplicates
                List<string> uniqueContextorValue = new List<string>();

                // First pass over fields whose names do not contain the form identity name. Each
                // value becomes a key built from _FormIdentityPropertyName, a dot, a double quote
                // and the value text, and each key is kept only once.
                foreach (var item in result.Where(ctxResult => !ctxResult.FieldName.Contains(category)))
                {
                    foreach (var value in item.ContextorValues)
                    {
                        var valueString = _FormIdentityPropertyName + ".\"" + value.Value.ToString();
                        if (!uniqueContextorValue.Contains(valueString))
                        {
                            uniqueContextorValue.Add(valueString);
                        }
                    }
                }

                //handle category search
                foreach (var item in result.Where(ctxResult => ctxResult.FieldName.Contains(Nornenia.Unify.Common.Constants.FormIdentityPropertyName)))
                {
                    // The field name must contain a dot. Without one, IndexOf returns -1 and
                    // Substring throws ArgumentOutOfRangeException. For a field named Cat.Id the
                    // prefix is Cat, and that prefix is what gets compared against the keys
                    // collected above.
                    var containingCategoryName =
                        item.FieldName.Substring(0, item.FieldName.IndexOf('.')); //everything before the dot

                    //avoid duplicates. There can be multiple appearances when different versions of the same form are in use
                    if (uniqueContextorValue.Contains(containingCategoryName))
                    {
                        foreach (var value in item.ContextorValues)
                        {
                            // Each value must be an integer string, or Convert.ToInt32 throws
                            // FormatException. Every id is added only once, and matchingCategories
                            // keeps first-seen order.
                            int intVal = Convert.ToInt32(value.Value.ToString());
                            if (!matchingCategories.Contains(intVal))
                            {
                                matchingCategories.Add(intVal);
                            }
                        }
                    }
                }

                return matchingCategories;
            }
        }
    }
}
