/*
 * Extends BaseFormData with search settings, the result type and whether operators are shown, each
 * raising a change notification through OnPropertyChanged.
 */
using System;
using System.ComponentModel.Composition;
using Nornenia.Forms.Controls;
using System.Runtime.Serialization;

namespace Nornenia.Forms.Search
{
    [Serializable]
    [DataContract]
    public class SearchFormData : BaseFormData
    {
        private ResultType _resultType;
        private bool _showOperators;

        public SearchFormData()
            : base()
        {
        }

        public SearchFormData(BaseFormData form)
            : base(form)
        {
        }

        /// <summary>
        /// Neither property has DataMember, so a data-contract round trip leaves ResultType at Auto
        /// and ShowOperators false.
        /// </summary>
        public ResultType ResultType
        {
            get { return _resultType; }
            set { _resultType = value; OnPropertyChanged("ResultType"); }
        }
        public bool ShowOperators
        {
            get { return _showOperators; }
            set { _showOperators = value; OnPropertyChanged("ShowOperators"); }
        }
    }
}
