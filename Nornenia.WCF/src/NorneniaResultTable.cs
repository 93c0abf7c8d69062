using System;
using System.Collections.Generic;
using Nornenia.Common;
#pragma warning disable IDE0079 // Unnötige Unterdrückung entfernen

namespace Nornenia.WCF
{
    #region NorneniaResultTable
    /// <summary>
    /// NorneniaResultTable - a collection to serialize a table from a database
    /// </summary>
    [Serializable]
    public class NorneniaResultTable
    {
        /// <summary>
        /// Values holds one object array per row, ordered to match ColumnNames.
        /// </summary>
        public List<string> ColumnNames;
        public List<object[]> Values; // need to de/serialize a 2D array (compatible in Java and .NET)
    }
    #endregion // NorneniaResultTable

}
