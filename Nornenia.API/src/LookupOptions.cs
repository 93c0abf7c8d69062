/*
 * Holds the parameters of a lookup as a data contract: a filter text, the names of the columns to
 * search it in, and the paging and sorting settings in a SearchOptions object, which the
 * constructor creates up front.
 */
using System.Collections.Generic;

namespace Nornenia.API
{
    [System.Runtime.Serialization.DataContractAttribute()]
    public class LookupOptions
    {
        private string _filterString;
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string FilterString
        {
            get { return _filterString; }
            set { _filterString = value; }
        }

        private List<string> _searchInColumns;
        [System.Runtime.Serialization.DataMemberAttribute()]
        public List<string> SearchInColumns
        {
            get { return _searchInColumns; }
            set { _searchInColumns = value; }
        }

        private SearchOptions _searchOptions;
        [System.Runtime.Serialization.DataMemberAttribute()]
        public SearchOptions SearchOptions
        {
            get { return _searchOptions; }
            set { _searchOptions = value; }
        }

        public LookupOptions()
        {
            // A new instance starts on page 1 with an empty sort list, while FilterString and
            // SearchInColumns stay null; DataContractSerializer does not run constructors, so a
            // payload without SearchOptions leaves it null.
            SearchOptions = new SearchOptions();
        }
    }
}
