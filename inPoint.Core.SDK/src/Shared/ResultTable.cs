/*
 * Pairs a list of column names with a list of value arrays.
 */
using System.Collections.Generic;

namespace inPoint.Core.SDK.Shared
{
    public class ResultTable
    {
        public List<string> ColumnNames;
        public List<object[]> Values;
    }
}
