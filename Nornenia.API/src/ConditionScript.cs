using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Nornenia.API
{
    /// <summary>
    /// We had to derive the class from MarshalByRefObject
    /// because of the way the scripts should be executed
    /// from the VerfahrensModul class. MBR was needed to
    /// be able to execute in a new AppDomain.
    /// </summary>
    public abstract class ConditionScript : MarshalByRefObject
    {
        /// <summary>
        /// Workflow condition; returns the decision and, like ActionScript, may replace the
        /// caller's work item through ref.
        /// </summary>
        public abstract bool Evaluate(object sender, ref IWorkItem WorkItem, INornenia4User CurrentUser, IDbConnection DBConn, IDbTransaction DBTr, IPAM4Modules Modules, IDictionary<String, object> Params);
    }
}
