/*
 * A text field for search forms, exported as "SearchText" and marked for data-contract
 * serialization. It starts with an empty operator list, keeps values in a MultipleValues holder
 * created on demand, joins them with GetSplitterChar for Value and passes assigned values to
 * SearchFieldValueExtensions.SetSearchValue. It also carries a LikeSearchWildCard setting.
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
    [ExportMetadata("Name", "SearchText")]
    [DataContract]
    public class SearchTextField : TextField, IFormSearchField
    {
        protected bool _useNotOperator = false;
        protected string _searchOperator = SearchFieldOperator.Equal.ToString();
        protected SearchFieldOccurance _occurance = SearchFieldOccurance.Mandatory;

        private MultipleValues _multipleValues = new MultipleValues();

        public SearchTextField()
        {
            // Capacity 5 but no entries, so assigning any operator other than a group marker
            // throws until the list is filled.
            OperatorsList = new SearchOperators(5);
        }

        [DataMember]
        public SearchOperators OperatorsList { get; set; }
        [DataMember]
        public string SearchOperator
        {
            get { return _searchOperator; }
            set
            {
                if (value != SearchFieldOperator.GroupBegin.ToString()
                    && value != SearchFieldOperator.GroupEnd.ToString())
                {
                    // OperatorsList must be non-null here, since it is read without a null check.
                    if (!OperatorsList.Contains(value))
                        throw new ArgumentOutOfRangeException("SearchOperator");
                }

                // A null or empty name that passes the check leaves the previous operator in
                // place, yet the change event still fires.
                if (!string.IsNullOrEmpty(value))
                {
                    _searchOperator = value;
                }
                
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
                // Built on first use because the data-contract serializer skips field
                // initializers; the holder is then bound to this field.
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

        public override bool HasValue()
        {
            // No holder means no value, and the holder is not created just to answer.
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

        /// <summary>
        /// Back is the enum's zero member, so a new field starts with Back, not None.
        /// </summary>
        private LikeSearchWildCard wildcardExtension;
        [DataMember]
        public LikeSearchWildCard WildcardExtension
        {
            get { return wildcardExtension; }
            set { wildcardExtension = value; }
        }

    }
}
