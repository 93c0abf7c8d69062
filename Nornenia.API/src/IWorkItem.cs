/*
 * One workflow task as a worker sees it: task id, mail flag, named field values, history, task
 * states, attached documents, active users, owning process and category. Documents are attached by
 * EID, as a string or an EID, or uploaded from a stream.
 */
using System.Collections.Generic;
using System.IO;
using Nornenia.Archive;

namespace Nornenia.API
{
    public interface IWorkItem
    {
        int TaskID { get; }
        bool EmailNotification { get; set; }

        Dictionary<string, IFieldValue> Properties { get; }
        List<ITaskHistory> TaskHistory { get; }
        Dictionary<string, ITaskStatus> WfTasks { get; }
        List<IDocumentInfo> Documents { get; }
        List<INornenia4User> ActiveUsers { get; }
        IProcess Process { get; }
        string CategoryName { get; set; }

        void AppendDocument(string EID);
        void AppendDocument(EID eid);
        /// <summary>
        /// The stream overloads return a string, while the EID overloads return nothing.
        /// </summary>
        string AppendDocument(Stream File, string Name);
        string AppendDocument(Stream File, string Name, IDictionary<string, object> DocumentProperties);

        void DeleteDocument(string EID);
        void DeleteDocument(EID EID);
    }
}
