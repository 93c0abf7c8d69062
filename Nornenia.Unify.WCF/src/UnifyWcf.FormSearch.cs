using System;
using System.Collections.Generic;
using System.Linq;
using Nornenia.Unify.Common;

namespace Nornenia.Unify.WCF
{
    /// <summary>
    /// IUnifyWcf search operations that had no method: contextor field list, the
    /// ontology-refined search and the in-process search over a stored search form.
    /// </summary>
    public partial class UnifyWcf
    {
        public List<SearchContextorField> GetContextors()
        {
            return searchManager.GetContextors();
        }

        /// <summary>
        /// Fulltext search for <paramref name="term"/> with the given criteria, narrowed to
        /// <paramref name="siteType"/> when one is given. <paramref name="sortFieldName"/> names a
        /// MailField (unknown names: no sort); <paramref name="sortOrder"/> "desc" sorts descending.
        /// The page size is the search service's default.
        /// </summary>
        public SearchResult DoFTSearchWithOntologyRefine(string term, List<SearchParameter> searchParams, int pageIndex, HierarchySiteType? siteType, string sortFieldName, string sortOrder, bool searchInMultipleContents)
        {
            var searchUri = new SearchURI();
            searchUri.SetSearchTerm(term, null);
            if (siteType.HasValue)
            {
                searchUri.SearchContext = DefinedSearchContext.SiteSearch;
                searchUri.SiteType = siteType.Value;
            }

            MailField sortField;
            searchUri.SortByMailField = !string.IsNullOrEmpty(sortFieldName) && Enum.TryParse(sortFieldName, true, out sortField)
                ? sortField
                : MailField.None;
            searchUri.SortDescending = string.Equals(sortOrder, "desc", StringComparison.OrdinalIgnoreCase)
                || string.Equals(sortOrder, "descending", StringComparison.OrdinalIgnoreCase);

            return searchManager.DoFulltextSearch(searchUri, searchParams ?? new List<SearchParameter>(), pageIndex, -1);
        }

        /// <summary>
        /// Searches with the stored search form <paramref name="formId"/>: every form attribute with a
        /// value in <paramref name="searchFields"/> (keyed by the field's common name) becomes a
        /// search-form criterion; fields the form does not have are ignored.
        /// </summary>
        public SearchResult SearchFreeTextForm(int formId, Dictionary<string, object> searchFields, int page, int pageSize)
        {
            SearchForm form = GetSearchForm(formId);
            if (form == null)
                throw new ArgumentException("Search form " + formId + " does not exist.", nameof(formId));

            var searchUri = new SearchURI { SearchContext = DefinedSearchContext.SchemaSearch };
            searchUri.SetSearchTerm(string.Empty, null);
            if (searchFields != null && form.Attributes != null)
            {
                foreach (SearchFormAttribute formAttribute in form.Attributes)
                {
                    object value;
                    if (formAttribute == null || formAttribute.FieldCommonName == null
                        || !searchFields.TryGetValue(formAttribute.FieldCommonName, out value) || value == null
                        || (value is string && ((string)value).Length == 0))
                        continue;

                    searchUri.AddAttribute(new SearchAttribute
                    {
                        Name = formAttribute.FieldCommonName,
                        Value = value,
                        Type = SearchAttributeType.SearchForm,
                        FormDisplayType = formAttribute.DefaultDisplayType
                    });
                }
            }

            return searchManager.DoFulltextSearch(searchUri, new List<SearchParameter>(), page, pageSize);
        }
    }
}
