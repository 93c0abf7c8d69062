/*
 * Fulltext result sort direction: ascending is 0, descending is 1.
 */
using System;

namespace Nornenia.API
{
    [Serializable()]
    public enum FTSortOrder
    {
        ASCENDING = 0,
        DESCENDING = 1
    }
}
