/*
 * A list field used in search forms, exported as "SearchList". Values are kept in a MultipleValues
 * holder: HasValue counts its entries, the Value getter joins them with GetSplitterChar or returns
 * null when there are none, and the setter passes input to
 * SearchFieldValueExtensions.SetSearchValue. The operator is stored as an enum name string and
 * validated against OperatorsList.
 */
using System;
using System.Linq;
using System.ComponentModel.Composition;
using App.Internal;
using Nornenia.Forms.Controls;
using System.Runtime.Serialization;

namespace Nornenia.Forms.Search
{
    [Serializable]
    [Export(typeof(IFormControl))]
    [ExportMetadata("Name", "SearchList")]
    public class SearchListField : ListField, IFormSearchField
    {
        protected bool _useNotOperator = false;
        /// <summary>
        /// Starts as the name "Equal", assigned to the field directly so no validation runs.
        /// </summary>
        protected string _searchOperator = SearchFieldOperator.Equal.ToString();
        protected SearchFieldOccurance _occurance = SearchFieldOccurance.Mandatory;

        private MultipleValues _multipleValues = new MultipleValues();

        public SearchListField()
        {
        }

        public SearchOperators OperatorsList { get; set; }
        public string SearchOperator
        {
            get { return _searchOperator; }
            set
            {
                // Group markers and a null OperatorsList both skip validation; an operator missing
                // from a non-null list throws ArgumentOutOfRangeException.
                if (value != SearchFieldOperator.GroupBegin.ToString()
                    && value != SearchFieldOperator.GroupEnd.ToString()
                    && this.OperatorsList!=null)
                {
                    if (!OperatorsList.Contains(value))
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

        public MultipleValues MultipleValues
        {
            get
            {
                // Re-attaches the holder to this field each time it is read.
                _multipleValues.Field = this;
                return _multipleValues;
            }
        }

        public char GetSplitterChar()
        {
            return String.Compare("Between", this.SearchOperator, true) == 0 ? SearchFieldExtensions.GetSplitCharBetween(this) : SearchFieldExtensions.GetSplitCharIn(this);
        }

        /// <summary>
        /// Counts held values and replaces the inherited test on the ToString of the stored value.
        /// </summary>
        public override bool HasValue()
        {
            return _multipleValues.Count > 0;
        }
        
        public override object Value
        {
            get
            {
                // An empty holder yields null instead of a joined result.
                return (_multipleValues.Count == 0) ? default(object) : String.Join(GetSplitterChar().ToString(), _multipleValues.AllValues);
            }
            set
            {
                // Bypasses ListField's setter, so the parent-to-child clearing in ListField does
                // not run for this field.
                SearchFieldValueExtensions.SetSearchValue(this, value);
            }
        }

        [DataMember]
        public int LevelId { get; set; }
        [DataMember]
        public SearchFieldRange SearchFieldRange { get; set; }
    }
}
