/*
 * Current state of a workflow task: status, which buttons are enabled, earlier statuses and
 * per-user statuses, all keyed by strings.
 */
using System.Collections.Generic;

namespace Nornenia.API
{
    public interface ITaskStatus
    {
        string TaskName { get; }
        string Status { get; }
        Dictionary<string, bool> EnabledButtons { get; }
        List<string> PreviousStatuses { get; }
        Dictionary<string, string> UserStatuses { get; }
    }
}
