/*
 * Pages where a custom action can be placed, now obsolete in favour of free-text pagelet ids.
 * Values run 0 to 16, then WinClient at 100, with Undefined as -1.
 */
using System;

namespace Nornenia.API
{
    [Obsolete("Use freetext PageletIds instead of this enum")]
    [Serializable()]
    public enum CustomActionPage
    {
        ResultPage = 0,
        DocCollection = 1,
        ContentList = 2,
        UserTaskForm = 3,
        TaskList = 4,
        TaskPane = 5,
        SearchFormPage = 6,
        DocCollectionTask = 7,
        DocCollectionAU = 8,
        DocCollectionVer = 9,
        OfficeApplication = 10,
        AccessControl = 11,
        SearchBoxModule = 12,
        TaskModule = 13,
        Desk = 14,
        SearchResult = 15,
        JumpList = 16,
        WinClient = 100,
        Undefined = -1
    }
}
