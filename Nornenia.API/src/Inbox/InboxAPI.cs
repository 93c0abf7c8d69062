/*
 * Declares the inbox service and the enums it works with. Filters group workflows per user, and
 * each filter member gets group and sort column definitions ordered by position. Task lists (open,
 * finished, reminder, started) are read through a filter together with an advanced filter, and
 * tasks are finished or saved through TaskItem objects.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Nornenia.Archive;

namespace Nornenia.API.Inbox
{
    public interface IInboxService
    {
        List<InboxFilter> GetFilters(int userId);
        int CreateFilter(string name);
        void DeleteFilter(int filterId);
        void RenameFilter(int filterId, string name);
        void AddFilterMember(int filterId, string workflowInternalId);
        void RemoveFilterMember(int filterId, string workflowInternalId);
        /// <summary>
        /// Adds a grouping column to a filter member, with a shared caption, the source of the
        /// field and its place among the member's group columns; removal and
        /// ChangeGroupFieldPosition find it by the same column name.
        /// </summary>
        void AddFilterMemberGroupDefinition(int filtermemberId, string dbColumnName,
            string CommonCaption, InboxFilter.GroupSortFieldSource groupFieldSource, int groupFieldPosition);
        void RemoveFilterMemberGroupDefinition(int filtermemberId, string dbColumnName);
        void ChangeGroupFieldPosition(int filtermemberId, string dbColumnName, int groupFieldPosition);
        /// <summary>
        /// Sort definitions mirror group definitions but carry a ListSortDirection instead of a
        /// caption.
        /// </summary>
        void AddFilterMemberSortDefinition(int filtermemberId, string dbColumnName,
            InboxFilter.GroupSortFieldSource sortFieldSource, ListSortDirection sortDirection, int sortFieldPosition);
        void RemoveFilterMemberSortDefinition(int filtermemberId, string dbColumnName);
        void ChangeSortFieldPosition(int filtermemberId, string dbColumnName, int sortFieldPosition);
        List<InboxWorkflow> GetWorkflows();
        List<WfTask> GetOpenTasks(int userId, string filterInternalId, InboxFilter.AdvancedInboxFilters advancedInboxFilter);
        List<WfTask> GetFinishedTasks(int userId, string filterInternalId, InboxFilter.AdvancedInboxFilters advancedInboxFilter);
        List<WfTask> GetReminderTasks(int userId, string filterInternalId, InboxFilter.AdvancedInboxFilters advancedInboxFilter);
        List<WfTask> GetStartedTasks(int userId, string filterInternalId, InboxFilter.AdvancedInboxFilters advancedInboxFilter);
        List<TaskSearchDefinition> GetWorkflowSearchForms(int userId);
        void DeleteWorkflowSearchForm(int formid);
        InboxFilter GetDefaultFilter(int userId);
        bool SetDefaultFilter(int userId, InboxFilter defaultFilter);
        WfTask GetTaskDetail(int taskID, string wfinternalid, int taskUserId);
        List<WfTask> GetTasksDetail(List<int> taskIds, int userId);
        /// <summary>
        /// The result is a bool, with an error text passed back in the out parameter; buttonId and
        /// buttonValue name the button that finishes the task.
        /// </summary>
        bool FinishTask(TaskItem taskItem, int userId, int buttonId, string buttonValue, out string errorMessage);
        bool SaveTaskValues(TaskItem taskItem);
        List<WorkflowGraphInfo> GetAllWorkflowVersions(string internalId);

        /// <summary>
        /// Each task id is paired with a DateTime as a dictionary key, so an id can appear only
        /// once per call.
        /// </summary>
        List<WfTask> AutomaticUnlockTasks(Dictionary<int, DateTime> taskIdsWithTimeStamps, int userId);
    }
    
    /// <summary>
    /// Workflow graph node kinds, numbered from 1, with split and join pairs for AND and OR
    /// branches.
    /// </summary>
    public enum NodeType
    {
        NORMAL = 1,
        START = 2,
        END = 3,
        AND_SPLIT = 4,
        AND_JOIN = 5,
        OR_SPLIT = 6,
        OR_JOIN = 7
    }

    /// <summary>
    /// Task states; NotSet is -1, so zero means Open rather than an unset value.
    /// </summary>
    public enum TaskStatus
    {

        NotSet = -1,
        Open = 0,
        Finished = 1,
        Reminder = 2,
        Cancelled = 3,
        Deleted = 4,
        TimeLimitFinish = 5
    }
}
