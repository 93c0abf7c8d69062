/*
 * Describes a workflow's graph for clients: its id and internal id, its nodes, and its button
 * sets. Each NodeInfo gives a node's id, its name and the button set attached to it. Each
 * WorkflowButtonSetInfo names a set and lists its values as strings. No list is created here, so
 * NodeInfoList, ButtonSetList and Values stay null until assigned.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Nornenia.API.Inbox
{
    [DataContract]
    public class WorkflowGraphInfo
    {
        [DataMember]
        public int WorkflowId
        {
            get;
            set;
        }
        [DataMember]
        public string InternalId
        {
            get;
            set;
        }
        [DataMember]
        public List<NodeInfo> NodeInfoList
        {
            get;
            set;
        }
        [DataMember]
        public List<WorkflowButtonSetInfo> ButtonSetList
        {
            get;
            set;
        }

        [DataContract]
        public class NodeInfo
        {
            [DataMember]
            public int NodeId
            {
                get;
                set;
            }
            [DataMember]
            public string NodeName
            {
                get;
                set;
            }
            [DataMember]
            public WorkflowButtonSetInfo WfButtonSetInfo
            {
                get;
                set;
            }
        }

        [DataContract]
        public class WorkflowButtonSetInfo
        {
            [DataMember]
            public int ButtonSetId
            {
                get;
                set;
            }
            [DataMember]
            public string Name
            {
                get;
                set;
            }
            [DataMember]
            public List<string> Values
            {
                get;
                set;
            }
        }
    }
}
