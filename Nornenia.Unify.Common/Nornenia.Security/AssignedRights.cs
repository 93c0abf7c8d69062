using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Nornenia.Security
{
    /// <summary>
    /// The rights one ACL entry grants to a user or a group (the other id is 0): the set of folder
    /// rights and the set of document rights.
    /// </summary>
    [Serializable]
    [DataContract]
    public partial class AssignedRights
    {
        [DataMember]
        public int UserId { get; set; }

        [DataMember]
        public int GroupId { get; set; }

        [DataMember]
        public string UserDisplayName { get; set; }

        [DataMember]
        public string GroupDisplayName { get; set; }

        [DataMember]
        public HashSet<FolderRights> FolderRights { get; set; } = new HashSet<FolderRights>();

        [DataMember]
        public HashSet<DocumentRights> DocumentRights { get; set; } = new HashSet<DocumentRights>();
    }
}
