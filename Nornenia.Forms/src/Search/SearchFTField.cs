/*
 * A list field used for full-text search, exported as "SearchFT". Values live in a MultipleValues
 * holder rather than ListField's storage: the Value getter joins them with GetSplitterChar and the
 * setter hands input to SearchFieldValueExtensions.SetSearchValue. The operator is kept as an enum
 * name string and checked against OperatorsList, and the operator, occurrence and negation setters
 * raise PropertyChanged through BaseControl.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using App.Internal;
using Nornenia.Forms.Controls;
using System.Runtime.Serialization;

namespace Nornenia.Forms.Search
{
    [Serializable]
    [Export(typeof(IFormControl))]
    [ExportMetadata("Name", "SearchFT")]
    public class SearchFTField : ListField, IFormSearchField
    {
        protected bool _useNotOperator = false;
        /// <summary>
        /// Operators are stored as names, so this starts as "Equal" and is set without validation.
        /// </summary>
        protected string _searchOperator = SearchFieldOperator.Equal.ToString();
        protected SearchFieldOccurance _occurance = SearchFieldOccurance.Mandatory;

        private MultipleValues _multipleValues = new MultipleValues();

        public SearchFTField()
        {
        }

        public SearchOperators OperatorsList { get; set; }
        public string SearchOperator
        {
            get { return _searchOperator; }
            set
            {
                // Group markers skip the check; with a null OperatorsList any name is accepted,
                // otherwise an unlisted name throws ArgumentOutOfRangeException.
                if (value != SearchFieldOperator.GroupBegin.ToString()
                    && value != SearchFieldOperator.GroupEnd.ToString())
                {
                    if (OperatorsList != null && !OperatorsList.Contains(value))
                        throw new ArgumentOutOfRangeException("SearchOperator");
                }

                _searchOperator = value;
                RaisePropertyChanged("SearchOperator");
            }
        }
        [DataMember]
        public SearchFieldOccurance Occurance
        {
            get { return _occurance; }
            set
            {
                _occurance = value;
                RaisePropertyChanged("Occurance");
            }
        }
        [DataMember]
        public bool UseNotOperator
        {
            get { return _useNotOperator; }
            set
            {
                _useNotOperator = value;
                RaisePropertyChanged("UseNotOperator");
            }
        }

        /// <summary>
        /// Points the holder back at this field on every read.
        /// </summary>
        public MultipleValues MultipleValues
        {
            get
            {
                _multipleValues.Field = this;
                return _multipleValues;
            }
        }

        /// <summary>
        /// "between" in any letter case picks the Between splitter; "Equal" or "In" gets the In
        /// splitter.
        /// </summary>
        public char GetSplitterChar()
        {
            return String.Compare("Between", this.SearchOperator, true) == 0 ? SearchFieldExtensions.GetSplitCharBetween(this) : SearchFieldExtensions.GetSplitCharIn(this);
        }

        public override object Value
        {
            get
            {
                return String.Join(GetSplitterChar().ToString(), _multipleValues.AllValues);
            }
            // Does not call ListField's setter, so dependent list fields are not cleared from
            // here.
            set
            {
                SearchFieldValueExtensions.SetSearchValue(this, value);
            }
        }

        [DataMember]
        public int LevelId { get; set; }
        [DataMember]
        public SearchFieldRange SearchFieldRange { get; set; }
    }

}
