/*
 * Extends a column value with two full-text flags, one for tokenizing and one for leaving the
 * column out of global search.
 */
using System;
using System.Runtime.Serialization;
using Nornenia.Archive;

namespace Nornenia.API.Result
{
    [DataContract]
    public class FulltextColumnValue : ColumnValue, IFulltextColumn
    {
        public FulltextColumnValue()
        {
        }

        /// <summary>
        /// The base constructor sets Name and Value and leaves Changed false; only the two flags
        /// are set here.
        /// </summary>
        public FulltextColumnValue(String name, object value, bool tokenize, bool excludeGlobalSearch) : base(name,value)
        {
            Tokenize = tokenize;
            ExcludeGlobalSearch = excludeGlobalSearch;
        }

        #region IFulltextColumn Members

        [DataMember]
        public bool Tokenize { get; set; }

        [DataMember]
        public bool ExcludeGlobalSearch { get; set; }
        #endregion
    }
}
