using System.Collections.Generic;
using System.Runtime.Serialization;
using Nornenia.Security;
using Nornenia.Unify.Common;

namespace inPoint.Plugins.CommandAction.FolderTemplates
{
    /// <summary>
    /// One folder of a folder template with its sub folders: the element's values (base class), the ACL it
    /// gets (<see cref="Rights"/>, or the format's default ACL) and the security rules set on it.
    /// CreateFromTemplateWorker creates the tree below a target element.
    /// </summary>
    [DataContract]
    public partial class HierarchyElementRecursive : HierarchyElement
    {
        public HierarchyElementRecursive()
        {
        }

        /// <summary>The sub folders (entries may be null).</summary>
        [DataMember] public List<HierarchyElementRecursive> Children { get; set; }

        /// <summary>The rights assigned to the folder, or null (then the format's rules or default ACL apply).</summary>
        [DataMember] public List<AssignedRights> Rights { get; set; }

        /// <summary>The security rules of the folder, in the order they apply.</summary>
        [DataMember] public List<HierarchyElementRule> Rules { get; set; }

        /// <summary>True when the folder keeps the default ACL of its format.</summary>
        [DataMember] public bool DefaultAcl { get; set; }
    }
}
