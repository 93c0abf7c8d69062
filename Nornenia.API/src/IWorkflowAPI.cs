/*
 * The workflow engine's contract: mail to users or groups, debug output, cancelling and finishing
 * processes, finding processes and role members, PDF conversion, and starting workflows. Each
 * StartWorkflow overload adds one parameter to the one before, ending with an overload that takes
 * a connection and a transaction.
 */
using System.Collections.Generic;
using System.Data;
using System.Collections;
using System.Data.SqlClient;
using Nornenia.DB; using static Nornenia.DB.DBAccess;
using Nornenia.Archive;

namespace Nornenia.API
{
    /// <summary>
    /// Task list, newest task, oldest task or forced task list, numbered explicitly from 0 to 3.
    /// </summary>
    public enum NextTaskType
    {
        Tasklist = 0,
        NewestTask = 1,
        OldestTask = 2,
        TasklistForce = 3
    }

    /// <summary>
    /// Mail priority, which only the SendMail overload for users and groups takes; the numbers run
    /// from Immediately (0) to Low (3).
    /// </summary>
    public enum Priority
    {
        Immediately = 0,
        High = 1,
        Medium = 2,
        Low = 3
    }

    public interface IWorkflowEngine
    {
        void SendMail(INornenia4User FromUser, INornenia4User ToUser, string Subject, string MessageBody);
        void SendMail(INornenia4User FromUser, INornenia4Group ToGroup, string Subject, string MessageBody);
        void SendMail(INornenia4User FromUser, IGroupMembers ToUsersGroups, string Subject, string MessageBody, Priority MailPriority);
        void DebugMessage(string msg);
        void CancelProcess(IProcess Process, INornenia4User User);
        void FinishProcess(IProcess Process, INornenia4User User);
        List<IProcess> FindProcesses(int workflowid, Hashtable properties);
        List<INornenia4User> GetWfRoleMembers(string WfGroupName);
        void ConvertFilesToPdf(string eid, string watermark);
        List<IProcess> GetDocumentProcesses(EID eid);
        List<IProcess> GetStartedAdhocs(IProcess process);

        void SaveExtendedProperties(IProcess process);

        /// <summary>
        /// Returns a database connection, which can be passed with a transaction to the last
        /// StartWorkflow overload.
        /// </summary>
        NorneniaDBConnection GetNewNorneniaDbConnection();

        IProcess StartWorkflow(INornenia4User creatorUser, string wfInternalId, List<EID> Documents);
        IProcess StartWorkflow(INornenia4User creatorUser, string wfInternalId, List<EID> Documents, Dictionary<string, string> ExtendedProperties);
        IProcess StartWorkflow(INornenia4User creatorUser, string wfInternalId, List<EID> Documents, Dictionary<string, string> ExtendedProperties, Dictionary<string, object> InitialValues);
        IProcess StartWorkflow(INornenia4User creatorUser, string wfInternalId, List<EID> Documents, Dictionary<string, string> ExtendedProperties, Dictionary<string, object> InitialValues, string eformEid);
        /// <summary>
        /// Takes a connection and a transaction, so the workflow start can run inside the caller's
        /// transaction alongside the caller's other database work.
        /// </summary>
        IProcess StartWorkflow(INornenia4User creatorUser, string wfInternalId, List<EID> Documents, Dictionary<string, string> ExtendedProperties, Dictionary<string, object> InitialValues, string eformEid, IDbConnection dbConn, IDbTransaction dbTransaction);
    }
}
