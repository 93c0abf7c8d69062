/*
 * One access point to the platform's modules: workflow engine, users, hierarchy, ACLs, results,
 * search and the archive.
 */
using Nornenia.Archive;

namespace Nornenia.API
{
    public interface IPAM4Modules
    {
        IWorkflowEngine WorkflowEngine { get; }
        IUserModule UserModule { get; }
        IHierarchyModule HierarchyModule { get; }
        IACLModule ACLModule { get; }
        IResultModule ResultModule { get; }
        ISearchModule SearchModule { get; }        
        INorneniaArchive NorneniaArchiveModule { get; }
    }
}
