/*
 * Serializable task record: an id set at construction and a dictionary of named tables, each
 * mapping keys to values; ObjectTables stays null until assigned.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Nornenia.API.Inbox
{ 
    [Serializable]
    [DataContract]
    public class TaskItem
    {
        public TaskItem( int taskId)
        {
            TaskID = taskId;
        }
        [DataMember]
        public int TaskID { get; set; }
        [DataMember]
        public Dictionary<string, Dictionary<string, object>> ObjectTables { get; set; }
    }
}
