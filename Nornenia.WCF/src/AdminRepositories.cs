/*
 * Pairs a repository with the id of the hierarchy that uses it and turns it into the DTO of its
 * kind for the admin API. The two interfaces declare the repository queries that the admin API
 * answers. ServiceFunctions narrows a candidate list to the lookup repositories a repository may
 * use. All of these read the Repository objects as given and never change them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HierarchyCommon;
using Nornenia.Archive;
using Nornenia.Common.Admin;
using Nornenia.DB;
using Nornenia.Unify.Common;

namespace Nornenia.WCF
{
    /// <summary>A repository as the admin API returns it: the repository and the hierarchy it belongs to.</summary>
    public partial class AdminRepositoryInfo
    {
        /// <summary>
        /// A hierarchyID of 0 means no hierarchy uses the repository, as when GetRepository by id
        /// finds none.
        /// </summary>
        public AdminRepositoryInfo(Repository repository, int hierarchyID)
        {
            Repository = repository;
            this.hierarchyID = hierarchyID;
        }

        public Repository Repository { get; }

        /// <summary>Id of the hierarchy that uses the repository (0: none).</summary>
        public int hierarchyID { get; }

        /// <summary>The DTO of the repository's kind.</summary>
        public RepositoryDTO AsRepositoryDTO()
        {
            // Folder, Document, LookupTable and ArchiveUnit each get their own DTO type; any other
            // kind, such as NotSet, falls back to the base RepositoryDTO.
            switch (Repository.repositoryObjectType)
            {
                case RepositoryObjectType.Document:
                    return new DocumentRepository(Repository);
                case RepositoryObjectType.Folder:
                    return new FolderRepository(Repository);
                case RepositoryObjectType.LookupTable:
                    return new LookupRepository(Repository);
                case RepositoryObjectType.ArchiveUnit:
                    return new AURepository(Repository);
                default:
                    return new RepositoryDTO(Repository);
            }
        }
    }

    /// <summary>Repository relations of the admin API (lookup repository relations).</summary>
    public partial interface IDbAccessExt
    {
        /// <summary>
        /// Each pair names the same column on both sides, because the relation is found by matching
        /// column names.
        /// </summary>
        IEnumerable<fieldSchema> GetRepositoryRelationships(int tenantId, int userId, int gsrId, string sourceRepositoryId, string targetRepositoryId);
    }

    public partial interface IAdminDbAccess
    {
        List<Repository> GetRepositories(int tenantId);
        List<Repository> GetRepositories(int tenantId, int gsrId, int repositoryType);
        AdminRepositoryInfo GetRepository(int hierarchyId, int repositoryType, int tenantId);
        AdminRepositoryInfo GetRepository(string repositoryId, int repositoryType, int tenantId);
        IEnumerable<ColumnInfo> GetColumnInfo(string gsrRepositoryId, string repositoryId, int tenantId);
        List<RepositoryDTO> GetHierarchyRepositories(int gsrId, string gsrRepositoryId);
        IEnumerable<AbstractRepositoryField> GetRepositoryFields(int tenantId, string repositoryId);
        IEnumerable<AbstractRepositoryField> GetRepositoryFieldsByLookup(int tenantId, string folderRepositoryId, string lookupRepositoryId);
        List<ColumnInfo> GetRepositoryRelations(string parentRepositoryId, string childRepositoryId, int tenantId);
    }

    /// <summary>The lookup repositories a repository can use.</summary>
    public static partial class ServiceFunctions
    {
        /// <summary>The lookup repositories among the candidates (same tenant as the repository); none without a repository.</summary>
        public static IEnumerable<Repository> GetLookupRepositories(AdminRepositoryInfo repository, List<Repository> candidates)
        {
            // A missing repository or candidate list yields an empty sequence instead of an
            // exception.
            if (repository?.Repository == null || candidates == null)
            {
                return Enumerable.Empty<Repository>();
            }
            // Example: for a repository of tenant 2, candidates (lookup, tenant 2), (lookup,
            // tenant 3) and (folder, tenant 2) keep only the first. The filter is lazy, so it runs
            // when the caller enumerates it.
            return candidates.Where(c => c.repositoryObjectType == RepositoryObjectType.LookupTable && c.tenantId == repository.Repository.tenantId);
        }
    }
}
