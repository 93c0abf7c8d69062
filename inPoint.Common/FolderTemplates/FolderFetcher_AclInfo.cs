using System.Collections.Generic;
using System.Runtime.Serialization;
using Nornenia.Security;

namespace inPoint.Common.FolderTemplates
{
    /// <summary>The access control list of an item as a folder template needs it: the ACL in force and its rights.</summary>
    [DataContract]
    public partial class FolderFetcher_AclInfo
    {
        [DataMember] public int CurrentAclId { get; set; }
        [DataMember] public List<AssignedRights> Rights { get; set; }
    }
}
