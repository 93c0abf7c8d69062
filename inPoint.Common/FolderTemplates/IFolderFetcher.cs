using System.Collections.Generic;
using System.Threading.Tasks;
using Nornenia.Security;
using Nornenia.Unify.Common;

namespace inPoint.Common.FolderTemplates
{
    /// <summary>
    /// What building a folder template reads from the services: the security of an item, the rights
    /// of an ACL and the children of an element. (The implementation in inPoint.Core.API.Templates also
    /// offers Security_RepositoryGetItemSecurityRuleAsync; its rule type Nornenia.Security.SecurityRule
    /// is not available to this assembly, so that member is not part of the interface.)
    /// </summary>
    public interface IFolderFetcher
    {
        /// <summary>The ACL of the item, or null.</summary>
        Task<FolderFetcher_AclInfo> Security_RepositoryGetSecurityAsync(string itemUri);

        Task<List<AssignedRights>> Security_RepositoryGetAssignedRightsAsync(int aclId);

        /// <summary>The child elements including links, or null when they cannot be read.</summary>
        Task<List<HierarchyElement>> Element_GetChildsWithLinksAsync(string itemUri);
    }
}
