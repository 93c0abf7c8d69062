/*
 * Date input for search forms, exported to MEF under the name SearchDate and marked for both data
 * contract and runtime serialization. Operator, occurrence and NOT flag each raise a change when
 * set, and the operator, kept as text, decides which splitter character multi-value input uses.
 * The raw Value is held privately and counts as present only when it parses as a date.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.ComponentModel.Composition;
using Nornenia.Forms.Controls;

namespace Nornenia.Forms.Search
{
    #region SearchDateField
    [DataContract]
    [Serializable]
    [Export(typeof(IFormControl))]
    [ExportMetadata("Name", "SearchDate")]
    public class SearchDateField : DateField, IFormSearchField
    {
        protected bool _useNotOperator;
        protected string _searchOperator = SearchFieldOperator.Equal.ToString();
        protected SearchFieldOccurance _occurance = SearchFieldOccurance.And;
        private object _value;
        private MultipleValues _multipleValues = new MultipleValues();

        public SearchDateField()
        {
        }

        #region Public Properties

        [DataMember]
        public SearchOperators OperatorsList { get; set; }

        [DataMember]
        public string SearchOperator
        {
            get
            {
                return _searchOperator;
            }
            set
            {
                // Group begin and end markers skip the list check, so they are accepted even when
                // the list lacks them.
                if (value != SearchFieldOperator.GroupBegin.ToString() && value != SearchFieldOperator.GroupEnd.ToString())
                {
                    // Any other operator must be in the list, when one is set. Otherwise
                    // ArgumentOutOfRangeException is thrown, the current operator is kept and no
                    // change is raised.
                    if (OperatorsList != null && !OperatorsList.Contains(value))
                    {
                        throw new ArgumentOutOfRangeException("SearchOperator");
                    }

                }

                _searchOperator = value;

                RaisePropertyChanged("SearchOperator");
            }
        }

        [DataMember]
        public SearchFieldOccurance Occurance
        {
            get
            {
                return _occurance;
            }
            set
            {
                _occurance = value;
                RaisePropertyChanged("Occurance");
            }
        }

        [DataMember]
        public bool UseNotOperator
        {
            get
            {
                return _useNotOperator;
            }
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
                // Data contract deserialization skips field initializers, so a deserialized
                // instance can arrive here with a null list.
                if (_multipleValues == null)
                {
                    _multipleValues = new MultipleValues();
                }

                // The owner link is reset on every read, so a recreated or deserialized list
                // always points back at this field.
                _multipleValues.Field = this;

                return _multipleValues;
            }
        }

        public char GetSplitterChar()
        {
            // Case-insensitive: "Between" or "BETWEEN" pick the between splitter; any other
            // operator, including null, uses the in splitter.
            if (string.Compare("between", this.SearchOperator, true) == 0)
            {
                return this.GetSplitCharBetween();
            }
            else
            {
                return this.GetSplitCharIn();
            }
        }

        public override bool HasValue()
        {
            DateTime dtTest = DateTime.Now;

            if (_value != null)
            {
                // The text form is parsed with the current culture, so both a DateTime and a date
                // string count, while "abc" does not.
                return DateTime.TryParse(_value.ToString(), out dtTest);
            }
            else
            {
                return false;
            }
        }

        public override object Value
        {
            get
            {
                return _value;
            }
            // Only the private field changes: the base property is not called and no change is
            // raised.
            set
            {
                _value = value;
            }
        }

        [DataMember]
        public int LevelId { get; set; }

        [DataMember]
        public SearchFieldRange SearchFieldRange { get; set; }

        #endregion
    }
    #endregion
}
