/*
 * Contract for a form's data source: Init takes the form, the lookup and full-text methods return
 * DataTables, and ConvertToSearchParam builds an object array of search parameters, optionally
 * from named properties.
 */
using System.Data;
using Nornenia.Forms.Controls;

namespace Nornenia.Forms
{
    public interface IDataAdapter 
    {
        void Init(BaseFormData form);

        DataTable GetListLookupData(ListField field, string searchValue = null);
        DataTable GetFullTextSuggestion(string keyword);
        DataTable GetFullTextDYM(string keyword);
        DataTable GetFullTextOntology(string keyword);
        DataTable GetFullTextContextor(string keyword, string[] propertyNames, int limit);

        object[] ConvertToSearchParam(string[] propertyNames = null);
    }
}
