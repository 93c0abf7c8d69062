using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Linq;
using HierarchyCommon;
using Nornenia.API;
using Nornenia.DB;
using SearchBoxCommon;
using wpcommon;
using static Nornenia.DB.DBAccess;

namespace HierarchyModule
{
    /// <summary>
    /// Module members that the remoting facade (<see cref="Services"/>) and the other parts of the module
    /// call on <see cref="HierarchyModule.Instance"/>. They hand the call on to the hierarchy manager, its
    /// data access or the cached hierarchies.
    /// </summary>
    public partial class HierarchyModule
    {
        /// <summary>The cache of repositories (the module itself, it answers GetRepository).</summary>
        internal static HierarchyModule RepositoryManager
        {
            get { return Instance; }
        }

        private DataAccess ManagerDataAccess
        {
            get { return hierarchyManager.DataAccess; }
        }

        #region repositories

        /// <summary>The repository with the id from the cache; with includeAll also an invalid one.</summary>
        public Repository GetRepository(int repositoryID, bool includeAll)
        {
            return hierarchyManager.GetRepositoryById(repositoryID, includeAll);
        }

        public Repository GetRepository(string repositoryName)
        {
            return hierarchyManager.GetRepositoryByName(repositoryName);
        }

        public Repository GetRepositoryByInternalID(string internalId)
        {
            return hierarchyManager.GetRepositoryByInternalId(internalId);
        }

        public List<Repository> GetRepositoriesByFullTableName(string fullTableName)
        {
            return hierarchyManager.GetRepositoriesByFullTableName(fullTableName);
        }

        public Repository GetFirstRepositoryByTableName(string tableName)
        {
            return hierarchyManager.GetFirstRepositoryByTableName(tableName);
        }

        /// <summary>Reads the repository from the database (not from the cache); throws when it does not exist.</summary>
        public Repository GetRepositoryFromDB(int repositoryID)
        {
            bool isInvalid;
            return hierarchyManager.GetRepositoryFromDB(repositoryID, true, out isInvalid);
        }

        public Repository GetDocumentRepositoryCheckEid(ItemURI uri, Nornenia.Archive.EID eid)
        {
            return hierarchyManager.GetDocumentRepositoryCheckEid(uri, eid);
        }

        public Repository doctype(int archiveUnitId)
        {
            return hierarchyManager.doctype(archiveUnitId);
        }

        /// <summary>The repository that holds the repository field.</summary>
        public Repository GetFieldsRepository(int repositoryFieldID)
        {
            int repositoryID = ManagerDataAccess.GetFieldsRepository(repositoryFieldID);
            return GetRepository(repositoryID, false);
        }

        /// <summary>
        /// Reads the repository again from the database; with reloadAllHierarchies every cached hierarchy is
        /// reloaded as well, so levels that show the repository see the change.
        /// </summary>
        public void ReloadRepository(int repositoryID, bool reloadAllHierarchies)
        {
            hierarchyManager.ReloadRepositoryEntries(repositoryID);
            if (reloadAllHierarchies)
            {
                foreach (int hierarchyID in hierarchyManager.Hierarchies.Keys.ToList())
                {
                    hierarchyManager.ReloadHierarchy(hierarchyID);
                }
            }
        }

        public bool ExistsMasterItem4LinkTable(string linkTableName)
        {
            return hierarchyManager.ExistsMasterItem4LinkTable(linkTableName);
        }

        #endregion

        #region repository fields

        public RepositoryField GetRepositoryField(int repositoryFieldID)
        {
            return hierarchyManager.GetRepositoryField(repositoryFieldID);
        }

        public RepositoryField GetRepositoryField(NorneniaDBConnection con, IDbTransaction trans, string schema, int repositoryFieldID)
        {
            return ManagerDataAccess.GetRepositoryField(con, trans, schema, repositoryFieldID);
        }

        public RepositoryFieldList GetRepositoryFieldListWithAssocClassLevels(int repositoryID, int classificationHierarchyID)
        {
            return hierarchyManager.GetRepositoryFieldListWithAssocClassLevels(repositoryID, classificationHierarchyID);
        }

        public RepositoryField GetTablesForeignKey(int pkRepositoryID, int fkRepositoryID)
        {
            return hierarchyManager.GetTablesForeignKey(pkRepositoryID, fkRepositoryID);
        }

        public void AssociateRepositoryFields(int hierarchyID, int repositoryID, RepositoryFieldList rfs)
        {
            ManagerDataAccess.AssociateRepositoryFields(hierarchyID, GetRepository(repositoryID, false), rfs);
        }

        /// <summary>The classified fields of the classification hierarchy.</summary>
        public RepositoryFieldList GetAssociatedFields(int classificationHierarchy)
        {
            return hierarchyManager.GetClassifiedFieldsForHierarchy(classificationHierarchy);
        }

        public void ClearRulePermissionValues(int tableId, string sqlcolumnName)
        {
            ManagerDataAccess.ClearRulePermissionValues(tableId, sqlcolumnName);
        }

        public void FillTmpAllTabColumns(string owner, string tableName)
        {
            ManagerDataAccess.FillTmpAllTabColumns(ConfigurationFileManager.NorneniaDbSchema, owner, tableName, null, null, false);
        }

        public void FillTmpAllTabColumns(string owner, bool reload)
        {
            ManagerDataAccess.FillTmpAllTabColumns(ConfigurationFileManager.NorneniaDbSchema, owner, string.Empty, null, null, reload);
        }

        #endregion

        #region primary and foreign key values

        public List<NameValueEx> GetTypedPrimaryKeyValuesForUri(ItemURI uri, bool isDocument, bool ignoreShare, bool isSecurity)
        {
            return hierarchyManager.GetTypedPrimaryKeyValuesForUri(uri, isDocument, ignoreShare, isSecurity);
        }

        public List<NameValueEx> GetTypedForeignKeyValuesForUri(ItemURI uri, bool isDocument, bool ignoreShare)
        {
            return hierarchyManager.GetTypedForeignKeyValuesForUri(uri, isDocument, ignoreShare);
        }

        public List<NameValueEx> GetTypedPrimaryKeyValuesForRepository(Repository repository, List<NameValue> primaryKeyValues)
        {
            return hierarchyManager.GetTypedPrimaryKeyValuesForRepository(repository, primaryKeyValues);
        }

        #endregion

        #region hierarchies and levels

        public DataTable GetHierarchyList(int tenantId)
        {
            return hierarchyManager.GetHierarchyList(tenantId);
        }

        public string GetComponentIdByHierarchyId(int hierarchyId)
        {
            return ManagerDataAccess.GetComponentIdByHierarchyId(hierarchyId);
        }

        public int CreateLevel(int hierarchyID, int parentLevelID, int repositoryID, int foreignKeyID,
            NorneniaDBConnection connection = null, IDbTransaction transaction = null)
        {
            return ManagerDataAccess.CreateLevel(hierarchyID, parentLevelID, repositoryID, foreignKeyID, connection, transaction);
        }

        public void DeleteHierarchy(int hierarchyID)
        {
            ManagerDataAccess.DeleteHierarchy(hierarchyID);
        }

        public void DeleteHierarchyLevel(int hierarchyID, int levelID)
        {
            ManagerDataAccess.DeleteHierarchyLevel(hierarchyID, levelID);
        }

        public void DeleteDocXmlViewHierarchies(XmlViewHierarchies docXmlViewHierarchies)
        {
            ManagerDataAccess.DeleteDocXmlViewHierarchies(docXmlViewHierarchies);
        }

        public void AssignDocXmlViewHierarchies(XmlViewHierarchy docXmlViewHierarchy)
        {
            ManagerDataAccess.AssignDocXmlViewHierarchies(docXmlViewHierarchy);
        }

        /// <summary>The level the uri points at (the root level for level id 0).</summary>
        private HierarchyLevel GetUriLevel(ItemURI uri)
        {
            Hierarchy hierarchy = hierarchyManager.Hierarchies[uri.HierarchyID];
            return uri.LevelID == 0 ? hierarchy.RootHierarchyLevel : hierarchy.FindLevelByID(uri.LevelID);
        }

        /// <summary>The folder level below the level of the uri, or null when there is none.</summary>
        public HierarchyLevel GetNextFolderLevel(ItemURI uri)
        {
            HierarchyLevel level = GetUriLevel(uri);
            if (level == null || !level.HasFolderLevel)
                return null;
            return level.FolderLevel;
        }

        public HierarchyLevel GetNextDocumentLevel(ItemURI uri)
        {
            return hierarchyManager.GetNextDocumentLevel(uri);
        }

        /// <summary>True when the level of the uri has a document level below it.</summary>
        public bool MasterItemHasDocLevel(string uri)
        {
            HierarchyLevel level = GetUriLevel(new ItemURI(uri));
            return level != null && level.HasDocumentLevel;
        }

        /// <summary>All levels of the hierarchy.</summary>
        public HierarchyLevelList GetAllFolderHierarchyLevels(int hierarchyID)
        {
            return GetAllFolderHierarchyLevels(hierarchyID, 0, null, null);
        }

        /// <summary>All levels of the hierarchy that match the folder and document search range fields.</summary>
        public HierarchyLevelList GetAllFolderHierarchyLevels(int hierarchyID, StringCollection hFolderSearchRangeCtrls, StringCollection hDocSearchRangeCtrls)
        {
            return GetAllFolderHierarchyLevels(hierarchyID, 0, hFolderSearchRangeCtrls, hDocSearchRangeCtrls);
        }

        /// <summary>The levels from the level with the id downwards (all levels for 0) that match the fields.</summary>
        public HierarchyLevelList GetAllFolderHierarchyLevels(int hierarchyID, int levelID, StringCollection hFolderSearchRangeCtrls, StringCollection hDocSearchRangeCtrls)
        {
            return hierarchyManager.Hierarchies[hierarchyID].GetFilteredLevels(levelID, 0, hFolderSearchRangeCtrls, hDocSearchRangeCtrls);
        }

        /// <summary>The ids of the levels of all hierarchies that show the repository.</summary>
        public List<int> GetAllFolderHierarchyLevelIDs(int repositoryID)
        {
            List<int> result = new List<int>();
            foreach (Hierarchy hierarchy in hierarchyManager.Hierarchies.Values)
            {
                foreach (HierarchyLevel level in hierarchy.GetHierarchyLevelsByRepId(repositoryID))
                {
                    if (!result.Contains(level.LevelID))
                        result.Add(level.LevelID);
                }
            }
            return result;
        }

        /// <summary>The parent levels of the levels of the hierarchy that show the repository (each once).</summary>
        public HierarchyLevelList GetAllParentLevels(int hierarchyID, int repositoryID)
        {
            Hierarchy hierarchy = hierarchyManager.Hierarchies[hierarchyID];
            HierarchyLevelList result = new HierarchyLevelList();
            foreach (HierarchyLevel level in hierarchy.GetHierarchyLevelsByRepId(repositoryID))
            {
                HierarchyLevel parent = hierarchy.GetParentLevel(level.LevelID);
                if (parent != null && !result.Contains(parent))
                    result.Add(parent);
            }
            return result;
        }

        #endregion

        #region result formats

        /// <summary>Stores the result format of a level; returns the number of rows written (0 on failure).</summary>
        public int SaveResultFormat(int hierarchyId, int levelID, ResultFormat3 resultFormat)
        {
            return hierarchyManager.ResultFormatManager.Add(levelID, resultFormat);
        }

        public int SaveRepositoryResultFormat(int repositoryID, ResultFormat3 resultFormat)
        {
            return hierarchyManager.ResultFormatManager.SaveRepositoryResultFormat(repositoryID, resultFormat);
        }

        /// <summary>The result format of the repository; the same for every user.</summary>
        public ResultFormat3 GetRepositoryResultFormat(NorneniaUserId norneniaUserId, int repositoryID)
        {
            return hierarchyManager.ResultFormatManager.GetRepositoryResultFormat(repositoryID);
        }

        #endregion

        #region documents

        public bool CanDeleteDocumentFromArchive(string eid)
        {
            return hierarchyManager.CanDeleteDocumentFromArchive(eid);
        }

        public EidUriCollection DeleteLogicalDocuments(NorneniaUser currentUser, List<ItemURI> docUris, string userMachineName, bool restore)
        {
            return hierarchyManager.DeleteLogicalDocuments(currentUser, docUris, userMachineName, restore);
        }

        public Tuple<DateTime?, string> UpdateDeletionDateOfRecycledItem(NorneniaUser currentUser, string userMachineName, ItemURI itemUri, DateTime newDeletionDate)
        {
            return hierarchyManager.UpdateDeletionDateOfRecycledItem(currentUser, userMachineName, itemUri, newDeletionDate);
        }

        #endregion
            #region overloads of the remoting facade

        /// <summary>
        /// The hierarchy with the name, when it belongs to the tenant (or one of them is tenant 0);
        /// an unknown name fails in the name lookup of <see cref="Hierarchies"/>.
        /// </summary>
        public Hierarchy GetTenantHierarchy(int tenantId, string hierarchyName)
        {
            Hierarchy hierarchy = hierarchyManager.Hierarchies[hierarchyName];
            // Checks the tenant in the same way as for an id (throws HierarchyNotFoundException).
            hierarchyManager.GetTenantHierarchy(tenantId, hierarchy.HierarchyID);
            return hierarchy;
        }

        /// <summary>The hierarchy with the name (the name lookup of <see cref="Hierarchies"/> fails for an unknown name).</summary>
        public Hierarchy GetHierarchy(string hierarchyName)
        {
            return hierarchyManager.Hierarchies[hierarchyName];
        }

        public RepositoryFieldList GetRepositoryFieldList(int repositoryID)
        {
            return hierarchyManager.GetRepositoryFieldList(repositoryID);
        }

        public FieldType GetColumnDataType(string owner, string tableName, string columnName)
        {
            return ManagerDataAccess.GetColumnDataType(owner, tableName, columnName);
        }

        public NamedItemURI GetNamedItemUri(NorneniaUser currentUser, string uri)
        {
            return GetNamedItemUri(currentUser, new ItemURI(uri));
        }

        /// <summary>Queues the (re)indexing of the item in the fulltext index.</summary>
        public void InsertFTRequest(ItemURI itemURI)
        {
            InsertFTRequest(itemURI, false, inPoint.Fulltext.API.IndexAction.Index);
        }

        #endregion
    }
}
