/*
 * Adapts a form to a full-text search web service. It turns the form's SearchListField selections
 * into search parameters, calls the service for suggestions, did-you-mean, contextor and ontology
 * lookups, and converts the results into DataTables. The constructor calls Init to store the form
 * and fetch module services, then stores the user. The service client is built on first use and
 * reused after that. Every search call passes options with hierarchy -1 and the user's Id, so the
 * user and its Id must be set before searching.
 */
#region

using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using HierarchyModule;
using Nornenia.API;
using Nornenia.Forms;
using Nornenia.Forms.Controls;
using Nornenia.Forms.Search;
using workplace.searchboxmodule.NorneniaFTSearchService;
using SearchOperator = workplace.searchboxmodule.NorneniaFTSearchService.SearchOperator;
using wpcommon;

#endregion

namespace workplace.searchboxmodule
{
    public class NorneniaFormDataAdapter : Nornenia.Forms.IDataAdapter
    {
        /// <summary>
        /// Set by Init. GetSearchParams reads this form's SearchListField controls, so Init must
        /// run before any search that builds parameters.
        /// </summary>
        protected BaseFormData Form;

        /// <summary>
        /// Init runs before the user is stored. The user is only read later, when a search method
        /// dereferences its Id.
        /// </summary>
        public NorneniaFormDataAdapter(BaseFormData form, NorneniaUser norneniaUser)
        {
            Init(form);
            _norneniaUser = norneniaUser;
        }

        private NorneniaFTSearchClient NorneniaFTSearchClient
        {
            get
            {
                if (_norneniaFTSearchClient == null)
                {
                    try
                    {
                        string server = ConfigurationFileManager.NorneniaFTSearch;

                        if (server.StartsWith("http://") || server.StartsWith("https://"))
                        {
                            var client = new NorneniaFTSearchClient();
                            var ep = new Uri(server + "/NorneniaFTSearch.asmx");
                            client.Endpoint.Address = new System.ServiceModel.EndpointAddress(ep);
                            _norneniaFTSearchClient = client;
                        }
                        else
                            _norneniaFTSearchClient = new NorneniaFTSearchClient(server);
                    }
                    catch (Exception ex)
                    {
                        throw new ApplicationException("Is NorneniaFTSearch.exe function priviler defined at Hierarchy->Users and Roles->Role Page?", ex);
                    }
                }

                return _norneniaFTSearchClient;
            }
        }

        private Services _contextorServices;
        private HierarchyModule.Services _hierarchyService;
        private NorneniaUser _norneniaUser;
        private NorneniaFTSearchClient _norneniaFTSearchClient;

        public void Init(BaseFormData form)
        {
            Form = form;
            _contextorServices = SearchBoxModule.GetServices();
            _hierarchyService = HierarchyModule.HierarchyModule.GetServices();
        }

      

        /// <summary>
        /// Only HierarchyId is set on the options. Every caller in this class passes -1.
        /// </summary>
        private NorneniaFTSearchSearchOptions GetSearchOptions(int hierarchyId)
        {
            NorneniaFTSearchSearchOptions options = new NorneniaFTSearchSearchOptions();
            options.HierarchyId = hierarchyId;
            return options;
        }

        public DataTable GetListLookupData(ListField field, string searchValue = null)
        {
            if (field.LookupParentRepositoryID > 0)
            {
                var parentField = Form.GetFieldByRepositoryID(field.LookupParentRepositoryID);
                if (parentField is ListField parentListField)
                {
                    if (!string.IsNullOrEmpty(parentListField.Value as string) || ConfigurationFileManager.ParentLookupRequired)
                    {
                        return null;
                    }
                }
                else if (string.IsNullOrEmpty(searchValue))
                    return null;
            }

            if (string.IsNullOrEmpty(searchValue))
                return null;
            return null;
        }


        public DataTable GetFullTextSuggestion(string keyword)
        {
            var options = GetSearchOptions(-1);
            // _norneniaUser.Id must have a value. Reading Value on an empty nullable throws
            // InvalidOperationException before any service call is made.
            var suggestionResult = NorneniaFTSearchClient.SearchAsYouType(keyword, null, _norneniaUser.Id.Value, options);
            return GetSearcherSearchSuggestionResultDataTable(suggestionResult);
        }

        public DataTable GetFullTextDYM(string keyword)
        {
            var options = GetSearchOptions(-1);
            // Did-you-mean results share the count/score/text table shape used for suggestions and
            // ontology results.
            var dymResult = NorneniaFTSearchClient.DidYouMeanSearch(keyword, _norneniaUser.Id.Value, options);
            return GetSearcherSearchSuggestionResultDataTable(dymResult);
        }

        public DataTable GetFullTextContextor(string keyword, string[] propertyNames, int limit)
        {
            // A null propertyNames leaves contextorTerms null, so GetSearchParams excludes no
            // fields. The final argument is true for any limit other than -1, and the limit also
            // caps the rows built later.
            var contextorTerms = (propertyNames == null) ? null : propertyNames.ToList();
            var options = GetSearchOptions(-1);
            var contextualResult = NorneniaFTSearchClient.ContextorSearch(keyword, GetSearchParams(contextorTerms), contextorTerms, _norneniaUser.Id.Value, options, limit != -1);
            return GetSearcherContextorResultDataTable(contextualResult, propertyNames, limit);
        }

        public DataTable GetFullTextOntology(string keyword)
        {
            var options = GetSearchOptions(-1);
            var ontologyResult = NorneniaFTSearchClient.OntologySearch(new List<string>() { keyword }, GetSearchParams(null), _norneniaUser.Id.Value, options);
            // Sorting ascending and then reversing puts the highest score first. For example,
            // scores 0.2, 0.9, 0.5 become 0.9, 0.5, 0.2.
            var ontologyResultArray = ontologyResult.OrderBy(s => s.Score).Reverse().ToArray();
            return GetSearcherSearchSuggestionResultDataTable(ontologyResultArray);
        }

        /// <summary>
        /// Each SearchListField with selected values adds parameters, and fields with no values add
        /// nothing. A single value becomes one Must/Equal parameter. Several values are wrapped in
        /// a Must GroupBegin/GroupEnd pair holding one Should/Equal per value, so the group is
        /// required but any one value can satisfy it. For example, values A and B produce four
        /// parameters: begin, A, B, end.
        /// </summary>
        private List<SearchParam> GetSearchParams(IEnumerable<string> excludeFieldNames = null)
        {
            var searchParams = new List<SearchParam>();
            foreach (var listField in Form.GetControlsByType<SearchListField>())
            {
                //exclude the full text field
                if (excludeFieldNames != null)
                {
                    // Matching uses the field's ContextorFieldName with default string equality,
                    // which is case-sensitive.
                    if (excludeFieldNames.Contains(listField.ContextorFieldName))
                        continue;
                }
                
                var values = listField.MultipleValues.AllValues;
                if (values.Length == 0)
                    continue;

                if (values.Length > 1)
                {
                    searchParams.Add(new SearchParam()
                    {
                        Name = listField.ContextorFieldName,
                        Occurance = SearchOccurance.Must,
                        SearchOp = SearchOperator.GroupBegin
                    });

                    foreach (var value in values)
                    {
                        searchParams.Add(new SearchParam()
                        {
                            Name = listField.ContextorFieldName,
                            Occurance = SearchOccurance.Should,
                            SearchOp = SearchOperator.Equal,
                            Values = value
                        });
                    }

                    searchParams.Add(new SearchParam()
                    {
                        Name = listField.ContextorFieldName,
                        Occurance = SearchOccurance.Must,
                        SearchOp = SearchOperator.GroupEnd
                    });
                }
                else
                {

                    searchParams.Add(new SearchParam()
                    {
                        Name = listField.ContextorFieldName,
                        Occurance = SearchOccurance.Must,
                        SearchOp = SearchOperator.Equal,
                        Values = values[0]
                    });
                }
            }

            return searchParams;
        }


        /// <summary>
        /// Gives callers the same parameters as GetSearchParams, boxed into an object array, with
        /// the named fields excluded.
        /// </summary>
        public object[] ConvertToSearchParam(string[] propertyNames = null)
        {
            var searchParam = GetSearchParams(propertyNames);
            var searchParamList = searchParam.ToArray<object>();
            return searchParamList;
        }


        /// <summary>
        /// The columns are added without a type, so they hold strings and each count and score is
        /// converted when its row is added. Rows keep the order of the input sequence.
        /// </summary>
        private DataTable GetSearcherSearchSuggestionResultDataTable(IEnumerable<SearcherSearchSuggestion> results)
        {
            var dataTable = new DataTable();
            var countColumn = dataTable.Columns.Add("count");
            var scoreColumn = dataTable.Columns.Add("score");
            var textColumn = dataTable.Columns.Add("text");

            foreach (var item in results)
            {
                var dataRow = dataTable.Rows.Add(item.Count, item.Score, item.Text);
            }

            return dataTable;
        }

        /// <summary>
        /// Only result groups whose ContextorName equals the first requested field name, ignoring
        /// case, add rows. Within a group, rows are numbered from 0 and stop once i reaches limit.
        /// With limit 3 the indexes are 0, 1, 2. With -1, i never equals the limit, so every item
        /// is kept. The second column is named "count" and holds each item's Count.
        /// </summary>
        private DataTable GetSearcherContextorResultDataTable(IEnumerable<SearcherContextorResult> results, string[] contextorFieldNames, int limit)
        {
            var datatable = new DataTable();
            var indexColumn = datatable.Columns.Add("index");
            var columnNameColumn = datatable.Columns.Add("count");
            var termValueColumn = datatable.Columns.Add("termValue");


            foreach (var contextName in results)
            {
                if (string.Compare(contextName.ContextorName, contextorFieldNames[0], true) == 0)
                {

                    int i = 0;
                    foreach (var item in contextName.Result)
                    {
                        if (i == limit)
                            break;

                        // The index restarts at 0 for each matching group, so two matching groups
                        // would both produce rows starting at index 0.
                        var dataRow = datatable.Rows.Add(i, item.Count, item.Property.AsString);
                        i++;
                    }
                }
            }



            return datatable;
        }

    }
}
