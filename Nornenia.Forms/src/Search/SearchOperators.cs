/*
 * A serializable list of SearchOperator entries that the search fields use to decide which
 * operator names they accept.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using Nornenia.Forms.Controls;
using System.Runtime.Serialization;

namespace Nornenia.Forms.Search
{
    [Serializable]
    [CollectionDataContract(Name = "SearchOperators")]
    public class SearchOperators : List<SearchOperator>
    {
        public SearchOperators()
            : base()
        {
        }

        public SearchOperators(int length)
            : base(length)
        {
        }

        /// <summary>
        /// Matches on Name ignoring case: a list holding "Like" returns true for "like", and an
        /// empty list returns false.
        /// </summary>
        public bool Contains(string searchOperator)
        {
            return this.Where(c => String.Compare(c.Name, searchOperator, true) == 0).ToArray().Length > 0;
        }

    }

}
