using System.Collections.Generic;
using System.Runtime.Serialization;
using Nornenia.Unify.Common;

namespace inPoint.Plugins.CommandAction.FolderTemplates
{
    /// <summary>
    /// A stored folder template: a folder tree (<see cref="Folder"/>) that users may create below
    /// a folder under <see cref="TargetFolderName"/>, who may use it and who owns it.
    /// </summary>
    [DataContract]
    public partial class FolderTemplate
    {
        [DataMember] public string Name { get; set; }

        [DataMember] public string Description { get; set; }

        [DataMember] public string Icon { get; set; }

        [DataMember] public string TargetFolderName { get; set; }

        [DataMember] public List<MessageRecipientById> TargetUsers { get; set; }

        [DataMember] public List<MessageRecipientById> Owners { get; set; }

        [DataMember] public HierarchyElementRecursive Folder { get; set; }
    }
}
