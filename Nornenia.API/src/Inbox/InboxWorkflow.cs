/*
 * Names a workflow by display name and InternalID. InboxFilterMember builds on this type, and
 * InboxFilter matches dependencies against this InternalID.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;


namespace Nornenia.API.Inbox
{
    [Serializable]
    [DataContract]
    public class InboxWorkflow
    {
        public InboxWorkflow()
        {
        }

        public InboxWorkflow(string workflowName, string internalId)
        {
            WorkflowName = workflowName;
            InternalID = internalId;
        }

        [DataMember, XmlAttribute]
        public string WorkflowName { get; set; }


        [DataMember, XmlAttribute]
        public string InternalID { get; set; }

        /// <summary>
        /// For name "Approve" and id "W7" this yields "Approve[W7".
        /// </summary>
        public override string ToString()
        {
            return WorkflowName + "[" + InternalID;
        }
    }
}
