using System.Collections.Generic;
using System.Runtime.Serialization;
using Nornenia.Security;
using workplace.AccessControlCommon;

namespace inPoint.Plugins.CommandAction.FolderTemplates
{
    /// <summary>A security rule of a template folder with the rights it grants.</summary>
    [DataContract]
    public partial class HierarchyElementRule
    {
        [DataMember] public SecurityRule Rule { get; set; }

        [DataMember] public List<AssignedRights> Rights { get; set; }
    }
}
