/*
 * Paging, grouping and sorting state of a result grid: total rows as a long, page count, whether
 * more data exists, and search time.
 */
using System;
using System.Collections.Generic;

namespace Nornenia.API.Result
{
    public interface IResultGridDescription
    {        
        long TotalRowCount { get; }
        int PageCount { get; }
        bool MoreDataAvailable { get; }
        List<GroupColumn> GroupColumns { get; }
        List<SortColumn> SortColumns { get; }
        Double SearchTime { get; }
    }
}
