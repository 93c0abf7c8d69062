using System.Collections.Generic;
using System.Linq;
using HierarchyCommon;

namespace Nornenia.Common.Admin
{
    public partial class GsrRepository
    {
        /// <summary>Database owner (schema) of a group site record (NorneniaWCF.AdminListGSRs); not a data member.</summary>
        public string OwnerName { get; set; }

        /// <summary>
        /// The health report of the site of a hierarchy (NorneniaWCF admin API GetGsrRepositories):
        /// the site named like the hierarchy, checked against the tenant's repositories.
        /// </summary>
        public static GsrRepository ToGsrRepository(int tenantId, HierarchyInfo siteHierarchy, List<Repository> allTenantRepositories, List<HierarchyInfo> allTenantHierarchyInfos)
        {
            var dtos = (allTenantRepositories ?? new List<Repository>()).Select(ToDto).Where(d => d != null).ToList();
            return ToGsrRepository(tenantId, siteHierarchy?.hierarchyName, allTenantHierarchyInfos ?? new List<HierarchyInfo>(), dtos);
        }

        private static RepositoryDTO ToDto(Repository repository)
        {
            switch (repository?.repositoryObjectType)
            {
                case RepositoryObjectType.Document: return new DocumentRepository(repository);
                case RepositoryObjectType.Folder: return new FolderRepository(repository);
                case RepositoryObjectType.LookupTable: return new LookupRepository(repository);
                case RepositoryObjectType.ArchiveUnit: return new AURepository(repository);
                case null: return null;
                default: return new RepositoryDTO(repository);
            }
        }
    }
}
