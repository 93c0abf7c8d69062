using HierarchyCommon;

namespace Nornenia.Common.Admin
{
    public partial class RepositoryDTO
    {
        /// <summary>
        /// A plain repository DTO of a repository for callers outside this assembly (NorneniaWCF:
        /// AdminGetUsedSecurityForArchiveUnit lists the repositories that use an archive unit); the
        /// same values as the protected constructor the derived DTOs use.
        /// </summary>
        public RepositoryDTO(Repository source, bool plainDto = true) : this(source)
        {
        }
    }
}
