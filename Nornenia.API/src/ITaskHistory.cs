/*
 * One done step of a workflow task: task name, resulting status, who did it and when, and its
 * field values.
 */
using System;
using System.Collections.Generic;

namespace Nornenia.API
{
    public interface ITaskHistory
    {
        string TaskName { get; }
        string Status { get; }
        INornenia4User DoneUser { get; }
        DateTime DoneDate { get; }        
        Dictionary<string, object> FieldValues { get; }
    }
}
