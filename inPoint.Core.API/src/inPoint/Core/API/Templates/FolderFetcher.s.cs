/*
 * Adapts two synchronous service clients to an asynchronous folder-fetcher interface: security
 * lookups go to the second client, and child-hierarchy lookups go to the first. Each call runs on
 * the caller's thread, and its value is returned as an already-completed task.
 */
namespace inPoint.Core.API.Templates
{
    public class FolderFetcher : inPoint.Common.FolderTemplates.IFolderFetcher
    {
        private readonly Nornenia.Unify.WCF.IUnifyWcf _unifyWcf;
        private readonly Nornenia.WCF.INorneniaWCF _norneniaWcf;

        public FolderFetcher(Nornenia.Unify.WCF.IUnifyWcf unifyWCF, Nornenia.WCF.INorneniaWCF norneniaWCF)
        {
            // Both clients are required, so a null argument fails at construction rather than on a
            // later call.
            _unifyWcf = unifyWCF ?? throw new System.ArgumentNullException(nameof(unifyWCF));
            _norneniaWcf = norneniaWCF ?? throw new System.ArgumentNullException(nameof(norneniaWCF));
        }

        public System.Threading.Tasks.Task<inPoint.Common.FolderTemplates.FolderFetcher_AclInfo> Security_RepositoryGetSecurityAsync(string itemUri)
        {
            var x = _norneniaWcf.RepositoryGetSecurity(itemUri);
            // A null from the service gives a null result rather than an empty ACL object; only
            // CurrentAclId and Rights are copied.
            var result = x == null
                ? null
                : new inPoint.Common.FolderTemplates.FolderFetcher_AclInfo()
                {
                    CurrentAclId = x.CurrentAclId,
                    Rights = x.Rights
                };

            // This method is not async, so an exception from RepositoryGetSecurity reaches the
            // caller directly rather than inside the returned task.
            return System.Threading.Tasks.Task.FromResult<inPoint.Common.FolderTemplates.FolderFetcher_AclInfo>(result);
        }

        public System.Threading.Tasks.Task<System.Collections.Generic.List<workplace.AccessControlCommon.SecurityRule>> Security_RepositoryGetItemSecurityRuleAsync(string itemUri)
        {
            return System.Threading.Tasks.Task.FromResult<System.Collections.Generic.List<workplace.AccessControlCommon.SecurityRule>>(_norneniaWcf.RepositoryGetItemSecurityRules(itemUri));
        }

        public System.Threading.Tasks.Task<System.Collections.Generic.List<Nornenia.Security.AssignedRights>> Security_RepositoryGetAssignedRightsAsync(int aclId)
        {
            return System.Threading.Tasks.Task.FromResult<System.Collections.Generic.List<Nornenia.Security.AssignedRights>>(_norneniaWcf.RepositoryGetAssignedRights(aclId));
        }

        public async System.Threading.Tasks.Task<System.Collections.Generic.List<Nornenia.Unify.Common.HierarchyElement>> Element_GetChildsWithLinksAsync(string itemUri)
        {
            try
            {
                // The service call finishes before FromResult wraps its list.
                return await System.Threading.Tasks.Task.FromResult<System.Collections.Generic.List<Nornenia.Unify.Common.HierarchyElement>>(_unifyWcf.GetHierarchyElementChildsWithLinks(itemUri));
            }
            catch(System.Exception)
            {
                // Any exception becomes null, so callers cannot tell a failure from a service that
                // returned null.
                return null;
            }
        }
    }
}
