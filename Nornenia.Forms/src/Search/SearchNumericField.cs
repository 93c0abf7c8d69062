/*
 * A numeric field for search forms, exported as "SearchNumeric" and marked for data-contract
 * serialization. Values sit in a MultipleValues holder that is created on demand, since the
 * data-contract serializer runs no field initializers; Value joins them with GetSplitterChar and
 * the setter passes input to SearchFieldValueExtensions.SetSearchValue. The operator is stored as
 * a name string and checked against OperatorsList unless it is a group marker.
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
    [ExportMetadata("Name", "SearchNumeric")]
    [DataContract]
    public class SearchNumericField : NumericField, IFormSearchField
    {
        protected bool _useNotOperator = false;
        protected string _searchOperator = SearchFieldOperator.Equal.ToString();
        protected SearchFieldOccurance _occurance = SearchFieldOccurance.Mandatory;

        private MultipleValues _multipleValues = new MultipleValues();

        public SearchNumericField()
        {
        }

        /// <summary>
        /// With default member ordering the serializer reads members alphabetically, so
        /// OperatorsList is restored before SearchOperator is validated against it.
        /// </summary>
        [DataMember]
        public SearchOperators OperatorsList { get; set; }
        [DataMember]
        public string SearchOperator
        {
            get { return _searchOperator; }
            set
            {
                // GroupBegin and GroupEnd names always pass; any other name throws only when a
                // non-null OperatorsList lacks it.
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

        public MultipleValues MultipleValues
        {
            get
            {
                // A deserialized instance starts with null here, so the holder is built on first
                // use and then bound to this field.
                if (_multipleValues == null)
                    _multipleValues = new MultipleValues();

                _multipleValues.Field = this;
                return _multipleValues;
            }
        }

        public char GetSplitterChar()
        {
            return String.Compare("Between", this.SearchOperator, true) == 0 ? SearchFieldExtensions.GetSplitCharBetween(this) : SearchFieldExtensions.GetSplitCharIn(this);
        }

        /// <summary>
        /// Checks for null without creating the holder, so a freshly deserialized field reports no
        /// value.
        /// </summary>
        public override bool HasValue()
        {
            if (_multipleValues != null)
                return _multipleValues.Count > 0;
            else
                return false;
        }

        [DataMember]
        public override object Value
        {
            get
            {
                if (_multipleValues == null)
                    _multipleValues = new MultipleValues();

                // With "Between" as the operator the values are joined by the Between splitter,
                // otherwise by the In splitter.
                return String.Join(GetSplitterChar().ToString(), _multipleValues.AllValues);
            }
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
