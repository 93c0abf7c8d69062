using System;
using System.Collections.Generic;
using System.Linq;
using HierarchyCommon;
using Nornenia.Archive;

namespace Nornenia.WCF
{
    /// <summary>The archive coordinates of a document EID (archive, unit, document id).</summary>
    public partial class ItemUri
    {
        public ItemUri(string eid)
        {
            var parsed = new EID(eid);
            ArchiveId = parsed.Archive;
            UnitId = parsed.ArchiveUnit;
            Id = parsed.DocID;
        }

        public short ArchiveId { get; }
        public short UnitId { get; }
        public string Id { get; }
    }

    /// <summary>
    /// Entity types (document classes) of the admin API: the document repositories a hierarchy
    /// files documents in; a document's entity type is its description value ENTITY_TYPE.
    /// </summary>
    public partial class EntityTypeRepository
    {
        public const string EntityTypeValueName = "ENTITY_TYPE";

        /// <summary>The document repository of the hierarchy (by id) as its entity type.</summary>
        public List<EntityType> GetEntityTypes(string hierarchyId)
        {
            int id;
            if (!int.TryParse(hierarchyId, out id))
            {
                return new List<EntityType>();
            }
            HierarchyInfo hierarchy = HierarchyModule.HierarchyModule.GetServices().GetAllHierarchies().FirstOrDefault(h => h.hierarchyID == id);
            return hierarchy == null || hierarchy.DocumentRepositoryId == 0
                ? new List<EntityType>()
                : RepositoryProvider.GetRepositoryEntities(hierarchy.DocumentRepositoryId.ToString());
        }

        /// <summary>Sets the entity type (its id) of the document.</summary>
        public void SetEntityType(short archiveId, short unitId, string docId, EntityType entityType)
        {
            if (entityType == null) throw new ArgumentNullException(nameof(entityType));
            INorneniaArchive archive = NorneniaWCF.GetNorneniaArchiveForServer();
            var eid = new EID(archive.Location, archiveId, unitId, docId);
            IDocument document = archive.Retrieve(eid);
            IDescValue value;
            if (document.UserProps.TryGetValue(EntityTypeValueName, out value) && value != null)
            {
                value.Value = entityType.Id;
            }
            else
            {
                document.UserProps[EntityTypeValueName] = new DescValue(EntityTypeValueName, entityType.Id);
            }
            archive.Archive(document);
        }
    }

    /// <summary>Service context of the admin API.</summary>
    public static partial class Context
    {
        public static EntityTypeRepository Repository { get; } = new EntityTypeRepository();
    }

    /// <summary>Entity types of repositories.</summary>
    public static partial class RepositoryProvider
    {
        /// <summary>The repository (by id) as an entity type; none for an unknown repository.</summary>
        public static List<EntityType> GetRepositoryEntities(string repositoryId)
        {
            int id;
            Repository repository = int.TryParse(repositoryId, out id) ? HierarchyModule.HierarchyModule.GetServices().GetRepository(id, true, false) : null;
            return repository == null
                ? new List<EntityType>()
                : new List<EntityType> { new EntityType { Id = repository.repositoryID, Name = repository.repositoryName } };
        }
    }
}
