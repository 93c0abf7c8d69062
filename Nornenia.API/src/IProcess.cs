/*
 * A workflow instance: its creator and creation date, URI and ids, the workflow's name and id, a
 * settable time limit, string extended properties, report and e-form EIDs, and whether it is
 * finished.
 */
using System;
using System.Collections.Generic;

namespace Nornenia.API
{
    public interface IProcess
    {
        INornenia4User CreatorNORNENIA4User { get; }
        DateTime CreationDate { get; }
        int ObjectTblKeyValue { get; }
        string URI { get; }
        int ProcessID { get; }
        TimeSpan TimeLimit { get; set; }
        Dictionary<string, string> ExtendedProperties { get; }
        
        string ReportEID { get; }
        string EFormEID { get; }

        string WorkflowName { get; }
        int WorkflowID { get; }

        bool IsFinished { get; }
    }
}
