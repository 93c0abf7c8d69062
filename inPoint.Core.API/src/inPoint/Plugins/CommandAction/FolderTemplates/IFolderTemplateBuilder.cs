using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Nornenia.Unify.Common;

namespace inPoint.Plugins.CommandAction.FolderTemplates
{
    /// <summary>Makes folder templates from existing folders.</summary>
    public partial interface IFolderTemplateBuilder
    {
        /// <summary>The folder with its whole sub-tree and security, as a template folder.</summary>
        Task<HierarchyElementRecursive> CreateTemplateElement(HierarchyElement element, CancellationToken cancellationToken);

        FolderTemplate Build(string name, string description, HierarchyElementRecursive folder, string targetFolderName,
            List<MessageRecipientById> targetUsers, List<MessageRecipientById> owners);
    }
}
