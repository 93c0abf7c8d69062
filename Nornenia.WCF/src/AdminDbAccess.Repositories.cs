using System;
using System.Collections.Generic;
using System.Linq;
using HierarchyCommon;
using Nornenia.Common.Admin;
using Nornenia.DB;
using Nornenia.Unify.Common;

namespace Nornenia.WCF
{
    /// <summary>
    /// The repository queries of the admin API (NorneniaWCF), answered from the hierarchy
    /// module's repository and hierarchy caches; table columns come from the database
    /// (GetTableColumns).
    /// </summary>
    public partial class AdminDbAccess : IDbAccessExt
    {
        private static HierarchyModule.Services Hierarchies => HierarchyModule.HierarchyModule.GetServices();

        private static readonly RepositoryObjectType[] AdminKinds =
        {
            RepositoryObjectType.Folder, RepositoryObjectType.Document, RepositoryObjectType.LookupTable, RepositoryObjectType.ArchiveUnit
        };

        /// <summary>The repository kind of an admin API repository type number (RepositoryType); NotSet for others.</summary>
        private static RepositoryObjectType ToObjectType(int repositoryType)
        {
            switch ((RepositoryType)repositoryType)
            {
                case RepositoryType.Folder: return RepositoryObjectType.Folder;
                case RepositoryType.Document: return RepositoryObjectType.Document;
                case RepositoryType.Lookup: return RepositoryObjectType.LookupTable;
                default: return RepositoryObjectType.NotSet;
            }
        }

        /// <summary>All folder, document, lookup and archive unit repositories of the tenant.</summary>
        public List<Repository> GetRepositories(int tenantId)
        {
            return AdminKinds.SelectMany(k => Hierarchies.GetRepositoriesWithType(k, true))
                .Where(r => r.tenantId == tenantId)
                .ToList();
        }

        /// <summary>
        /// The tenant's repositories of the kind; with a site (gsrId) only those that the site's
        /// hierarchies use, or all lookup repositories of the tenant.
        /// </summary>
        public List<Repository> GetRepositories(int tenantId, int gsrId, int repositoryType)
        {
            RepositoryObjectType kind = ToObjectType(repositoryType);
            var repositories = Hierarchies.GetRepositoriesWithType(kind, true).Where(r => r.tenantId == tenantId).ToList();
            if (gsrId == 0 || kind == RepositoryObjectType.LookupTable)
            {
                return repositories;
            }
            var used = new HashSet<int>(SiteHierarchies(gsrId).SelectMany(h => new[] { h.FolderRepositoryId, h.DocumentRepositoryId }));
            return repositories.Where(r => used.Contains(r.repositoryID)).ToList();
        }

        /// <summary>The folder (type Folder) or document repository (other types) of a hierarchy of the tenant; null when none.</summary>
        public AdminRepositoryInfo GetRepository(int hierarchyId, int repositoryType, int tenantId)
        {
            HierarchyInfo hierarchy = Hierarchies.GetAllHierarchies().FirstOrDefault(h => h.hierarchyID == hierarchyId);
            if (hierarchy == null)
            {
                return null;
            }
            int repositoryId = (RepositoryType)repositoryType == RepositoryType.Folder ? hierarchy.FolderRepositoryId : hierarchy.DocumentRepositoryId;
            Repository repository = repositoryId == 0 ? null : Hierarchies.GetRepository(repositoryId, true, false);
            return repository == null || repository.tenantId != tenantId ? null : new AdminRepositoryInfo(repository, hierarchyId);
        }

        /// <summary>
        /// A repository of the tenant by id (number) or component id; with a type other than 0 it
        /// must be of that kind. The hierarchy is the first one that uses the repository.
        /// </summary>
        public AdminRepositoryInfo GetRepository(string repositoryId, int repositoryType, int tenantId)
        {
            Repository repository = FindRepository(repositoryId, tenantId);
            if (repository == null)
            {
                return null;
            }
            if (repositoryType != 0 && repository.repositoryObjectType != ToObjectType(repositoryType))
            {
                return null;
            }
            HierarchyInfo hierarchy = Hierarchies.GetAllHierarchies()
                .FirstOrDefault(h => h.DocumentRepositoryId == repository.repositoryID || h.FolderRepositoryId == repository.repositoryID);
            return new AdminRepositoryInfo(repository, hierarchy?.hierarchyID ?? 0);
        }

        /// <summary>The columns of the repository's table.</summary>
        public IEnumerable<ColumnInfo> GetColumnInfo(string gsrRepositoryId, string repositoryId, int tenantId)
        {
            Repository repository = FindRepository(repositoryId, tenantId);
            return repository == null ? new List<ColumnInfo>() : GetTableColumns(repository.owner, repository.tableName);
        }

        /// <summary>The folder and document repositories of the site's hierarchies.</summary>
        public List<RepositoryDTO> GetHierarchyRepositories(int gsrId, string gsrRepositoryId)
        {
            var result = new List<RepositoryDTO>();
            foreach (HierarchyInfo hierarchy in SiteHierarchies(gsrId))
            {
                foreach (int id in new[] { hierarchy.FolderRepositoryId, hierarchy.DocumentRepositoryId })
                {
                    Repository repository = id == 0 ? null : Hierarchies.GetRepository(id, true, false);
                    if (repository != null && !result.Any(r => r.RepositoryId == repository.repositoryID))
                    {
                        result.Add(new AdminRepositoryInfo(repository, hierarchy.hierarchyID).AsRepositoryDTO());
                    }
                }
            }
            return result;
        }

        /// <summary>The fields of the repository.</summary>
        public IEnumerable<AbstractRepositoryField> GetRepositoryFields(int tenantId, string repositoryId)
        {
            Repository repository = FindRepository(repositoryId, tenantId);
            return repository == null ? Enumerable.Empty<AbstractRepositoryField>() : repository.repositoryFieldList.Cast<AbstractRepositoryField>();
        }

        /// <summary>The fields of the folder repository that the lookup repository also has (by column name).</summary>
        public IEnumerable<AbstractRepositoryField> GetRepositoryFieldsByLookup(int tenantId, string folderRepositoryId, string lookupRepositoryId)
        {
            Repository lookup = FindRepository(lookupRepositoryId, tenantId);
            if (lookup == null)
            {
                return Enumerable.Empty<AbstractRepositoryField>();
            }
            var lookupColumns = new HashSet<string>(lookup.repositoryFieldList.Select(f => f.ColumnName), StringComparer.OrdinalIgnoreCase);
            return GetRepositoryFields(tenantId, folderRepositoryId).Where(f => lookupColumns.Contains(f.ColumnName));
        }

        /// <summary>The columns the child repository's table shares with the parent's (the relation columns).</summary>
        public List<ColumnInfo> GetRepositoryRelations(string parentRepositoryId, string childRepositoryId, int tenantId)
        {
            Repository parent = FindRepository(parentRepositoryId, null);
            Repository child = FindRepository(childRepositoryId, null);
            if (parent == null || child == null)
            {
                return new List<ColumnInfo>();
            }
            var parentColumns = new HashSet<string>(GetTableColumns(parent.owner, parent.tableName).Select(c => c.Name), StringComparer.OrdinalIgnoreCase);
            return GetTableColumns(child.owner, child.tableName).Where(c => parentColumns.Contains(c.Name)).ToList();
        }

        /// <summary>The relation columns of two repositories as source/target pairs.</summary>
        public IEnumerable<fieldSchema> GetRepositoryRelationships(int tenantId, int userId, int gsrId, string sourceRepositoryId, string targetRepositoryId)
        {
            return GetRepositoryRelations(sourceRepositoryId, targetRepositoryId, tenantId)
                .Select(c => new fieldSchema { SourceColumn = c.Name, TargetColumn = c.Name });
        }

        private static IEnumerable<HierarchyInfo> SiteHierarchies(int gsrId)
        {
            return Hierarchies.GetAllHierarchies().Where(h => h.gsrId == gsrId || h.hierarchyID == gsrId);
        }

        /// <summary>A repository by id (number) or component id; of the tenant when one is given.</summary>
        private static Repository FindRepository(string repositoryId, int? tenantId)
        {
            if (string.IsNullOrWhiteSpace(repositoryId))
            {
                return null;
            }
            int id;
            Repository repository = int.TryParse(repositoryId, out id)
                ? Hierarchies.GetRepository(id, true, false)
                : AdminKinds.SelectMany(k => Hierarchies.GetRepositoriesWithType(k, true))
                    .FirstOrDefault(r => string.Equals(r.ComponentID, repositoryId, StringComparison.OrdinalIgnoreCase));
            return repository != null && (tenantId == null || repository.tenantId == tenantId.Value) ? repository : null;
        }
    }
}
