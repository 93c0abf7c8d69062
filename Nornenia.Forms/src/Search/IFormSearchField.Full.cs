/*
 * Adds search settings to a form field: an operator checked against OperatorsList, a multi-value
 * holder, level and range scope, occurrence, negation, and the splitter char for joined values.
 */
using Nornenia.Forms.Controls;

namespace Nornenia.Forms.Search
{
    public interface IFormSearchField: IFormField
    {
        SearchOperators OperatorsList { get; set; }
        string SearchOperator { get; set; }
        
        MultipleValues MultipleValues { get; }

        int LevelId { get; set; }

        SearchFieldRange SearchFieldRange { get; set; }

        string ColumnName { get; set; }

        char GetSplitterChar();

        SearchFieldOccurance Occurance { get; set; }
        bool UseNotOperator { get; set; }
    }
}
