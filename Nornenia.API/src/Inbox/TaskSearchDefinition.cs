/*
 * Carries a saved task search: its id, its name and a workflow InternalID, plus tooltip rows. Each
 * row holds a caption, an operator and a value, all as strings. Only data-contract members are
 * marked, and no XML attributes are set.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Nornenia.API.Inbox
{
    [Serializable]
    [DataContract]
    public class TaskSearchDefinition
    {
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string WorkflowInternalId { get; set; }

        [DataMember]
        public IList<TaskSearchToolTipItem> ToolTip { get; set; }
    }

    [Serializable]
    [DataContract]
    public class TaskSearchToolTipItem
    {
        [DataMember]
        public string Caption { get; set; }

        [DataMember]
        public string Operator { get; set; }

        [DataMember]
        public string Value { get; set; }
    }
}
