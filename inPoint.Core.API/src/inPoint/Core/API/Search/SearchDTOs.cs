/*
 * Defines plain data shapes for listing search forms: a form has an id, a name and a list of
 * fields, and each field has a field type, a common name and a search operator.
 */
using Nornenia.Unify.Common;
using Nornenia.Unify.Common.Search;
using System.Collections.Generic;

namespace inPoint.Core.API.Search
{
    public class SearchFormFieldDTO
    {
        public SearchFormFieldTypeEnum FieldType { get; set; }
        public string CommonName { get; set; }

        public SearchOperator Operator { get; set; }
    }
        
    public class SearchFormDTO
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public List<SearchFormFieldDTO> Fields { get; set; }
    }   
}
