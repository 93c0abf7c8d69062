/*
 * Builds a ranked list of values for one category field, counting how often each value occurs
 * within the current search. GetCategoryContextor checks the category against
 * EnsureCategoryFieldMap and turns the search context into either an extra parameter or a site
 * type. It then passes these to SearchCategoryFields, which runs one contextor search per matching
 * field description and one per matching default mail field, and returns each search's list
 * separately. GetCategoryContextor flattens those lists, merges equal values by summing their
 * counts, then sorts and trims the result. The shared categoryFieldMaps cache is read under
 * cacheLock, and a cached map is cloned before it is narrowed.
 */
using Nornenia.Unify.Common;
using SearchOccurance = Nornenia.Unify.Common.Search.SearchOccurance;
using System;
using System.Collections.Generic;
using System.Linq;
using StringResources = ResourceStrings.StringResources;


namespace Nornenia.Unify.WCF
{
    using Nornenia.Common;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using ValueType = Nornenia.Unify.Common.ValueType;

    public partial class SearchManager
    {
        public partial class CategoryResolver
        {
            /// <summary>
            /// Returns the merged, count-ordered values for fieldName; valueType, when given,
            /// limits the searched fields to those whose type maps to it.
            /// </summary>
            public ContextorResult GetCategoryContextor(SearchURI searchURI, string fieldName, ValueType? valueType)
            {
                using (new NorneniaStopWatch(stopWatchLog, $"{nameof(GetCategoryContextor)}"))
                {
                    List<SearchParameter> contextorSearchParameters = new List<SearchParameter>();
                    // Staying null means SearchCategoryFields keeps field descriptions of every
                    // site type.
                    HierarchySiteType? contextorClickSiteType = null;
                    List<int> searchHierarchie;

                    using (new NorneniaStopWatch(stopWatchLog, StringResources.GetString(103632)))
                    {
                        using (new NorneniaStopWatch(stopWatchLog, $"verify category"))
                        {
                            // When EnsureCategoryFieldMap reports false, an empty ContextorResult
                            // is returned with Category and Values left as the constructor sets
                            // them; the using blocks still dispose their stopwatches.
                            if (!EnsureCategoryFieldMap(fieldName))
                            {
                                logger.Debug(() => $"{nameof(GetCategoryContextor)} categoryname not found '{fieldName}'");
                                return new ContextorResult();
                            }
                        }

                        // Element context pins the search to the selected element through a Must
                        // parameter; Document context instead narrows the fields by site type. Any
                        // other context adds neither restriction.
                        if (searchURI.SearchContext == DefinedSearchContext.Element)
                        {
                            contextorSearchParameters.Add(CreateSelectedElementParameter(searchURI));
                        }
                        else if (searchURI.SearchContext == DefinedSearchContext.Document)
                        {
                            contextorClickSiteType = searchURI.SiteType;
                        }

                        // These ids are handed on to GetFilteredFieldDescriptions to pick which
                        // field descriptions take part.
                        searchHierarchie = GetCategoryIds(searchURI);
                        logger.Debug(() => $"{nameof(GetCategoryContextor)} searchHierarchie:'{String.Join(",", searchHierarchie.Select(x=>x.ToString()))}'");
                    }

                    string sourceIdCategoryField = fieldName;

                    logger.Debug(() => $"{nameof(GetCategoryContextor)} sourceIdCategoryField:'{sourceIdCategoryField}'");
                   
                    ContextorResult ret = new ContextorResult();

                    List<List<SearchContextorResult>> allResults;
                    using (new NorneniaStopWatch(stopWatchLog, $"trying contextorsearches"))
                    {
                         allResults = SearchCategoryFields(sourceIdCategoryField, searchURI, contextorSearchParameters, contextorClickSiteType, searchHierarchie, valueType);
                    }
                  
                    ret.Category = sourceIdCategoryField;                    
                    ret.Values = new List<SearchContextorResultValueViewModel>();

                    using (new NorneniaStopWatch(stopWatchLog, $"collecting results"))
                    {
                        // allResults holds no null lists, because SearchCategoryFields adds only
                        // non-null search results, so the loops need no null checks at that level.
                        foreach (List<Common.SearchContextorResult> categoryResult in allResults)
                        {
                            foreach (Common.SearchContextorResult fromIndex in categoryResult)
                            {
                                foreach (Common.SearchContextorResultValues resultFromContextorOfIndex in fromIndex.ContextorValues)
                                {
                                    // Matching is by Value equality with a linear scan, so a value
                                    // returned by several fields or indexes ends up as one entry.
                                    SearchContextorResultValueViewModel currentResult = ret.Values.FirstOrDefault(x => x.Value == resultFromContextorOfIndex.Value);

                                    if (currentResult == null)
                                    {
                                        // The first occurrence of a value creates its entry,
                                        // tagged with the category name.
                                        ret.Values.Add(new SearchContextorResultValueViewModel(resultFromContextorOfIndex, sourceIdCategoryField));
                                    }
                                    else
                                    {
                                        // Later occurrences of the same value only add their Count
                                        // to the existing entry.
                                        currentResult.Count += resultFromContextorOfIndex.Count;
                                    }
                                }
                            }
                        }
                    }

                    // Keeps the highest counts, with SettingsName.ConstFacetMax giving the limit
                    // and 5 passed with it; OrderByDescending is stable, so ties keep first-seen
                    // order. For counts 9, 7, 5, 5, 2, 1 and a limit of 5, the trailing 1 is
                    // dropped.
                    ret.Values = ret.Values.OrderByDescending(x => x.Count).Take(UnifyWcf.GetSettingsProvider(searchManager.NorneniaWcf).Convert(SettingsName.ConstFacetMax, 5)).ToList();
                    logger.Debug(() => $"{nameof(GetCategoryContextor)} ret.Values: '{ret.Values?.Count}'");
                    return ret;
                }
            }

            /// <summary>
            /// Runs every contextor search for one category and returns each non-empty-handed
            /// result list as a separate entry; both field-map fields and default mail fields with
            /// the same common name are searched.
            /// </summary>
            private List<List<SearchContextorResult>> SearchCategoryFields(string category, SearchURI searchURI, List<SearchParameter> contextorSearchParameters, HierarchySiteType? siteType, List<int> searchHierarchie, ValueType? valueType = null)
            {
                using (new NorneniaStopWatch(stopWatchLog, StringResources.GetString(103818), category))
                {
                    logger.Debug(() => $"{nameof(SearchCategoryFields)} category:'{category}' siteType:'{siteType}'");

                    List<List<SearchContextorResult>> allResults = new List<List<SearchContextorResult>>();
                    List<SearchParameter> attributeParameters;
                    bool filterOnCategory;
                    CategoryFieldMap fieldMap;

                    // categoryFieldMaps is shared, so the lookup is done under cacheLock; a
                    // missing category leaves fieldMap null and only mail fields are searched.
                    lock (cacheLock)
                    {
                        fieldMap = categoryFieldMaps.FirstOrDefault(x => x.Category == category);
                    }

                    // Attributes named after the category itself are excluded, so its values are
                    // not filtered by a condition on that same category.
                    attributeParameters = searchManager.searchAttributeResolver.ResolveSearchAttributes(searchURI.Attributes.Where(x => x.Name != category).ToList(), default(HierarchySiteType));

                    filterOnCategory = false;
                    if (searchURI.ContextorFilter != null)
                    {
                        // This writes FieldName into the caller's ContextorFilter when
                        // FieldCommonName is empty, so the change is visible after the call
                        // returns.
                        if (string.IsNullOrEmpty(searchURI.ContextorFilter.FieldCommonName))
                        {
                            searchURI.ContextorFilter.FieldCommonName = searchURI.ContextorFilter.FieldName;
                        }
                        // The filter term is applied only when the filter targets this category;
                        // other filters are ignored here.
                        if (searchURI.ContextorFilter.FieldCommonName == category)
                        {
                            filterOnCategory = true;
                        }
                    }

                    if (fieldMap != null)
                    {
                        if (siteType.HasValue)
                        {
                            // Cloning gives a new FieldDescriptions list, so RemoveAll narrows the
                            // copy and the cached map in categoryFieldMaps stays whole.
                            fieldMap = fieldMap.Clone();
                            fieldMap.FieldDescriptions.RemoveAll(x => x.SiteType != siteType);
                        }
                        logger.Debug(() => $"{nameof(SearchCategoryFields)} fieldMap FieldDescriptions:'{fieldMap.FieldDescriptions?.Count}'");

                        List<FieldDescription> fieldDescriptions = fieldMap.GetFilteredFieldDescriptions(searchHierarchie);
                        if (valueType.HasValue)
                        {
                            // The value type selects the allowed TypeEnum values through
                            // ValueTypeToFieldTypeMap.
                            List<TypeEnum> typeEnums = ValueTypeToFieldTypeMap[valueType.Value];
                            // Element fields are listed first, then Document fields; descriptions
                            // of any other FieldType are dropped once a value type is given.
                            List<FieldDescription> typedFieldDescriptions = fieldDescriptions.Where(x => x.FieldType == FieldType.Element && typeEnums.Contains(x.Type)).ToList();
                            typedFieldDescriptions.AddRange(fieldDescriptions.Where(x => x.FieldType == FieldType.Document && typeEnums.Contains(x.Type)).ToList());
                            fieldDescriptions = typedFieldDescriptions;
                        }
                        logger.Debug(() => $"{nameof(SearchCategoryFields)} fieldDescriptions:'{fieldDescriptions.Count}'");

                        // Each description gets its own search with a fresh property and parameter
                        // list, so no parameters leak between fields.
                        foreach (FieldDescription fieldDescription in fieldDescriptions)
                        {
                            List<ContextorPropertyDescriptor> properties = new List<ContextorPropertyDescriptor>();
                            ContextorPropertyDescriptor property = new ContextorPropertyDescriptor();
                            List<SearchParameter> parameters = new List<SearchParameter>();
                            switch (fieldDescription.FieldType)
                            {
                                case FieldType.Document:
                                    property.DocField = fieldDescription.DocumentField;
                                    property.SiteType = fieldDescription.SiteType;
                                    if (filterOnCategory)
                                    {
                                        parameters.AddRange(SearchParameter.CreateContextorFilterDocument(fieldDescription.DocumentField.Value, fieldDescription.SiteType, searchURI.ContextorFilter.Term));
                                    }
                                    break;
                                case FieldType.Element:
                                    property.ElementField = fieldDescription.ElementField;
                                    property.SiteType = fieldDescription.SiteType;
                                    if (filterOnCategory)
                                    {
                                        parameters.AddRange(SearchParameter.CreateContextorFilterElement(fieldDescription.ElementField.Value, fieldDescription.SiteType, searchURI.ContextorFilter.Term));
                                    }
                                    // Only element fields get this element filter; document fields
                                    // do not.
                                    parameters.Add(SearchParameter.CreateElementFilter(null));
                                    break;
                            }
                            properties.Add(property);
                            parameters.AddRange(contextorSearchParameters);
                            // Every field search is limited to the element format the description
                            // came from, whatever its FieldType.
                            parameters.Add(SearchParameter.CreateFilterElementFormat(fieldDescription.ElementFormat.Id));
                            parameters.AddRange(attributeParameters);

                            // The search term is extended with a fixed resource string, and the
                            // same contextor parameters and attribute parameters are shared by
                            // every field search.
                            List<SearchContextorResult> results = searchManager.ContextorSearch(searchURI.SearchTerm + StringResources.GetString(65066), parameters, properties, 100, fieldDescription.SiteType, 100);
                            if (results != null)
                            {
                                logger.Debug(() => $"{nameof(SearchCategoryFields)} field '{fieldDescription.FieldType}' elementformat '{fieldDescription.ElementFormat.Id}' results:'{results.Count}'");
                            }
                            else
                            {
                                logger.Debug(() => $"{nameof(SearchCategoryFields)} field '{fieldDescription.FieldType}' elementformat '{fieldDescription.ElementFormat.Id}' no results");
                            }
                            // Null results are skipped, so a field with no results contributes
                            // nothing to allResults.
                            if (results != null)
                            {
                                allResults.Add(results);
                            }
                        }
                    }

                    // Default mail view settings whose CommonName equals the category are searched
                    // even when no field map exists for it.
                    IEnumerable<MailFieldViewSettings> mailFields = MailFieldViewSettings.GetDefaultMailViewSettings().Where(x => x.CommonName == category);
                    logger.Debug(() => $"{nameof(SearchCategoryFields)} mailFields:'{mailFields.Count()}'");

                    foreach (MailFieldViewSettings mailField in mailFields)
                    {
                        List<ContextorPropertyDescriptor> properties = new List<ContextorPropertyDescriptor>();
                        ContextorPropertyDescriptor property = new ContextorPropertyDescriptor();
                        List<SearchParameter> parameters = new List<SearchParameter>();
                        property.MailField = mailField.Field;
                        properties.Add(property);
                        if (filterOnCategory)
                        {
                            parameters.AddRange(SearchParameter.CreateContextorFilterMail(mailField.Field, searchURI.ContextorFilter.Term));
                        }
                        parameters.AddRange(contextorSearchParameters);
                        parameters.AddRange(attributeParameters);

                        // Mail searches pass no site type and no element format filter, unlike
                        // field searches.
                        List<SearchContextorResult> results = searchManager.ContextorSearch(searchURI.SearchTerm + StringResources.GetString(65066), parameters, properties, 100, null, 100);
                        if (results != null)
                        {
                            logger.Debug(() => $"{nameof(SearchCategoryFields)} mailfield '{mailField.Field}' results:'{results.Count}'");
                        }
                        else
                        {
                            logger.Debug(() => $"{nameof(SearchCategoryFields)} mailfield '{mailField.Field}' no results");
                        }
                        if (results != null)
                        {
                            allResults.Add(results);
                        }
                    }

                    return allResults;
                }
            }

            /// <summary>
            /// Builds a Must, Equal parameter whose value is the short URL of the selected
            /// element's ItemURI, with level lookup turned off.
            /// </summary>
            private SearchParameter CreateSelectedElementParameter(SearchURI searchURI)
            {
                return new SearchParameter()
                {
                    FieldName = StringResources.GetString(103893),
                    Occurance = SearchOccurance.Must,
                    SearchOp = SearchOperatorType.Equal,
                    Values = new API.ItemURI(searchURI.SelectedElementItemURI).ShortUrl,
                    UseLevelLookup = false
                };
            }

            private string DescribeFieldMapCount()
            {
                // Places the cached map count between two resource strings; it reads
                // categoryFieldMaps without taking cacheLock.
                return StringResources.GetString(103918) + categoryFieldMaps.Count.ToString() + StringResources.GetString(103979);
            }

            public partial class CategoryFieldMap
            {
                /// <summary>
                /// The owning SearchManager, kept so clones and FieldDescription.Create can use it.
                /// </summary>
                SearchManager searchManager;

                public CategoryFieldMap(SearchManager searchManager) { this.searchManager = searchManager; }

                /// <summary>
                /// Builds the field descriptions for the category from the given element formats
                /// through FieldDescription.Create.
                /// </summary>
                public CategoryFieldMap(SearchManager searchManager, string category, List<ElementFormat> elementFormats, CategoryFieldMapType type)
                {
                    this.searchManager = searchManager;
                    logger.Debug(() => $"{nameof(CategoryFieldMap)} -create Category'{category}' with elementformats'{string.Join(",", elementFormats?.Select(x => x.FormatName))}'");
                    Type = type;
                    Category = category;
                    FieldDescriptions = FieldDescription.Create(searchManager, category, elementFormats);
                }

                /// <summary>
                /// The clone gets a new FieldDescriptions list holding the same FieldDescription
                /// objects, and an ItemUriFilter rebuilt from the original's string form; removing
                /// from the clone's list leaves this map unchanged.
                /// </summary>
                public CategoryFieldMap Clone()
                {
                    CategoryFieldMap clone = new CategoryFieldMap(searchManager)
                    {
                        Category = this.Category,
                        FieldDescriptions = this.FieldDescriptions?.ToList(),
                        ItemUriFilter = ItemUriFilter == null ? null : new API.ItemURI($"{ItemUriFilter}"),
                        Type = this.Type
                    };
                    return clone;
                }

                public CategoryFieldMapType Type { get; set; }
                /// <summary>
                /// Copied into clones by rebuilding from its string form; not read elsewhere in
                /// this file.
                /// </summary>
                public API.ItemURI ItemUriFilter { get; set; }
                public string Category { get; set; }
            }
        }
    }
}
