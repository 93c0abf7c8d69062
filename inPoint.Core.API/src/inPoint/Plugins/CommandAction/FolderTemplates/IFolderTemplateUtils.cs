using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Nornenia.Unify.Common;

namespace inPoint.Plugins.CommandAction.FolderTemplates
{
    /// <summary>
    /// Storage, permissions and use of the folder templates of a site.
    /// </summary>
    public partial interface IFolderTemplateUtils
    {
        Task<List<FolderTemplate>> GetTemplates(IUriInfos info);

        Task SetTemplates(IUriInfos info, List<FolderTemplate> templates);

        bool IsSameSite(FolderTemplate template, IUriInfos info);

        bool IsAllowedToEditOrDelete(FolderTemplate template, IUriInfos info);

        bool IsAllowedToUse(FolderTemplate template, IUriInfos info);

        bool CanCreateBelow(FolderTemplate template, IUriInfos info);

        /// <summary>
        /// Creates the template's folder tree below <paramref name="target"/> under
        /// <paramref name="folderName"/>; gives the new top folder.
        /// </summary>
        Task<HierarchyElement> CreateFromTemplate(HierarchyElement target, HierarchyElementRecursive template, string folderName,
            IUriInfos info, int userId, Dictionary<string, object> values, CancellationToken cancellationToken,
            bool copyRights, bool copyRules, bool copyExtraFields);
    }
}
