using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using HierarchyCommon;
using Nornenia.API;
using Nornenia.Common.Admin;
using Nornenia.Forms;
using Nornenia.Forms.Search;
using Nornenia.Security;
using Nornenia.WCF.DTO.SearchForm;
using SearchBoxCommon;
using workplace.AccessControlModule;
using workplace.server.docdeskmodule;
using wpcommon;

namespace Nornenia.WCF
{
    /// <summary>
    /// INorneniaWCF operations written from their contract, their neighbours and the module calls that exist: admin repositories
    /// (AdminCreateDocumentRepository, AdminImportLookupRepository), shares (HierarchyModule
    /// HierarchyShareItem/Document, SearchEngineModule.ShareListHierarchyItems), the full-text
    /// permission lists of AccessControlModule, repository items (HierarchyManager) and the
    /// search box forms (SearchBoxModule).
    /// </summary>
    public partial class NorneniaWCF
    {
        #region Admin: repositories

        /// <summary>Deepest hierarchy level GetColumnLevelReferences looks at.</summary>
        private const int MaxLevelDepth = 64;

        /// <summary>
        /// Creates the archive unit repository of an archive unit (root only), as
        /// AdminCreateDocumentRepository does for document repositories: the repository points
        /// at the unit's descriptor table.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public int AdminCreateAURepository(AURepository aURepository)
        {
            if (aURepository == null)
            {
                throw new ArgumentNullException(nameof(aURepository));
            }

            using var sw = new NorneniaStopWatch(_sw, "AdminCreateAURepository", aURepository.ArchiveId, aURepository.ArchiveUnitId, aURepository.RepositoryName);
            try
            {
                NorneniaUser currentUser = CurrentNorneniaUser;
                EnsureUserIsRoot(currentUser, "AdminCreateAURepository");
                var pa = NorneniaArchiveHelper.ConnectForUser(currentUser, null);
                var archiveData = EnsureArchiveIdAndArchiveUnitId(pa, aURepository);

                // The descriptor table of the unit is "owner.table".
                var tables = pa.GetTableName(aURepository.ArchiveId, aURepository.ArchiveUnitId);
                string[] desc = tables.Desc.Split('.');
                string owner = desc[0];
                string tableName = desc[desc.Length - 1];

                int repositoryId = workplace.server.repository.RepositoryModule.GetServices().CreateRepositoryItem(archiveData.Name, (int)aURepository.ArchiveId,
                    aURepository.RepositoryName, aURepository.RepositoryDesc,
                    workplace.Utilities.GenerateInternalID(GlobalParams.HomeDirectory, aURepository.RepositoryName), aURepository.ComponentId, owner, tableName,
                    RepositoryObjectType.ArchiveUnit, (int)aURepository.ArchiveUnitId, false, aURepository.TenantId,
                    aURepository.SecurityMode, aURepository.DefaultAclId, null, null, 0);

                ReloadRepository(repositoryId, owner, true);
                return repositoryId;
            }
            catch (Exception ex)
            {
                _log.Error($"AdminCreateAURepository {aURepository}", ex);
                throw;
            }
        }

        /// <summary>
        /// Creates a repository field for every column of the repository's table that has none
        /// yet (primary key columns as key fields) and returns how many were created.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public int AdminCreateRepositoryFields(int repositoryId)
        {
            NorneniaUser currentUser = CurrentNorneniaUser;
            Repository repository = HierarchyModule.HierarchyModule.GetServices().GetRepository(repositoryId);
            if (repository == null)
            {
                throw new ArgumentException($"Repository {repositoryId} not found", nameof(repositoryId));
            }
            EnsureUserIsTenantAdminOrRoot(currentUser, repository.tenantId, $"to create the fields of repository {repositoryId}");

            var services = workplace.server.repository.RepositoryModule.GetServices();
            var existing = new HashSet<string>(services.GetRepositoryFields(repository).Select(f => f.ColumnName), StringComparer.OrdinalIgnoreCase);

            int created = 0;
            System.Data.DataSet columns = services.GetRepositoryItemColumns(repositoryId);
            if (columns != null && columns.Tables.Count > 0)
            {
                System.Data.DataTable table = columns.Tables[0];
                foreach (System.Data.DataRow row in table.Rows)
                {
                    string columnName = Convert.ToString(row[table.Columns.Contains("COLUMN_NAME") ? "COLUMN_NAME" : table.Columns[0].ColumnName]);
                    if (string.IsNullOrEmpty(columnName) || existing.Contains(columnName))
                    {
                        continue;
                    }
                    bool primaryKey = table.Columns.Contains("PRIMARY_KEY") && row["PRIMARY_KEY"] != DBNull.Value && Convert.ToBoolean(row["PRIMARY_KEY"]);
                    services.InsertRepositoryField(repositoryId, columnName, primaryKey);
                    existing.Add(columnName);
                    created++;
                }
            }

            if (created > 0)
            {
                ReloadRepository(repositoryId, repository.owner, true);
            }
            return created;
        }

        /// <summary>
        /// The hierarchy levels (as text) of the given tables whose repository uses the column;
        /// UnifyWCF's SearchManager asks this for the folder tables of a site type.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public List<string> GetColumnLevelReferences(string columnName, List<string> fullTableNames)
        {
            var result = new List<string>();
            if (string.IsNullOrEmpty(columnName) || fullTableNames == null || fullTableNames.Count == 0)
            {
                return result;
            }

            var tables = new HashSet<string>(fullTableNames, StringComparer.OrdinalIgnoreCase);
            var hm = HierarchyModule.HierarchyModule.GetServices();
            foreach (HierarchyInfo hierarchy in hm.GetAllHierarchies())
            {
                // Levels are looked up depth by depth (depths start at 1) until a depth has none (at most MaxLevelDepth).
                for (int depth = 1; depth < MaxLevelDepth; depth++)
                {
                    var levels = HierarchyModule.HierarchyModule.Instance.GetFolderHierarchyLevels(hierarchy.hierarchyID, depth);
                    if (levels == null || levels.Count == 0)
                    {
                        break;
                    }
                    foreach (HierarchyModule.HierarchyLevel level in levels)
                    {
                        Repository repository = level.Repository;
                        if (repository == null || !tables.Contains(repository.fullTableName))
                        {
                            continue;
                        }
                        if (repository.repositoryFieldList.Any(f => string.Equals(f.ColumnName, columnName, StringComparison.OrdinalIgnoreCase)))
                        {
                            string entry = $"{hierarchy.hierarchyName}/{level.LevelName}";
                            if (!result.Contains(entry))
                            {
                                result.Add(entry);
                            }
                        }
                    }
                }
            }
            return result;
        }

        #endregion

        #region Shares and full-text permissions

        /// <summary>Shares a folder item in the share hierarchy; returns the share uri.</summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string HierarchyShareItem(int hierarchyId, string shareName, string uri, List<AssignedRights> rights, DateTime expiration)
        {
            NorneniaUser user = CurrentNorneniaUser;
            uri = new ItemUriUtil(uri).OriginalItemUri("WCF:HierarchyShareItem");
            return HierarchyModule.HierarchyModule.Instance.HierarchyShareItem(user, hierarchyId, shareName, uri, rights, expiration);
        }

        /// <summary>Shares a document in the share hierarchy; returns the share uri.</summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string HierarchyShareDocument(int hierarchyId, string shareName, string uri, List<AssignedRights> rights, DateTime expiration)
        {
            NorneniaUser user = CurrentNorneniaUser;
            uri = new ItemUriUtil(uri).OriginalItemUri("WCF:HierarchyShareDocument");
            return HierarchyModule.HierarchyModule.Instance.HierarchyShareDocument(user, hierarchyId, shareName, uri, rights, expiration);
        }

        /// <summary>The ACL ids whose documents the current user may see (full-text filter).</summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public List<int> HierarchyAclsListAllowed()
        {
            NorneniaUser user = CurrentNorneniaUser;
            return AccessControlModule.instance().GetFtAllowedAclIdsForUserAsList(user.Id.Value);
        }

        /// <summary>The preprocessed permission ids of the current user (full-text filter), as text.</summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string HierarchyPreprocessedIdList()
        {
            NorneniaUser user = CurrentNorneniaUser;
            return AccessControlModule.instance().GetFtPreprocessedIdsForUser(user.Id.Value);
        }

        /// <summary>The ids of the unexpired shares of the user's share hierarchy.</summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public List<int> HierarchyShareListAllowedId()
        {
            var shareIds = new List<int>();
            ListAllowedShares(null, shareIds);
            return shareIds;
        }

        /// <summary>The links of the unexpired shares of the user's share hierarchy.</summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public List<ElementLink> HierarchyShareListAllowed()
        {
            var shareLinks = new List<ElementLink>();
            ListAllowedShares(shareLinks, null);
            return shareLinks;
        }

        private void ListAllowedShares(List<ElementLink> shareLinks, List<int> shareIds)
        {
            NorneniaUser user = CurrentNorneniaUser;
            var hm = HierarchyModule.HierarchyModule.GetServices();
            var shareHierarchies = hm.GetTenantHierarchies(user.TenantId, HierarchyType.shared);
            foreach (HierarchyInfo shareHierarchy in shareHierarchies ?? new List<HierarchyInfo>())
            {
                var uri = new ItemURI(shareHierarchy.hierarchyID);
                workplace.searchenginemodule.SearchEngineModule.GetServices().ShareListHierarchyItems(user, uri, shareHierarchy, shareLinks,
                    new List<Nornenia.API.Result.DavHierarchyItem>(), shareIds, true, true);
            }
        }

        #endregion

        #region Items

        /// <summary>
        /// The full item uri of a simple (short) uri; with resolveLink a link uri is resolved to
        /// the uri of the item it points at.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string ItemResolveSimpleUri(string simpleItemuri, bool resolveLink)
        {
            var util = new ItemUriUtil(simpleItemuri);
            ItemURI itemUri = resolveLink ? util.OriginalItemURI("WCF:ItemResolveSimpleUri") : util.ItemURI("WCF:ItemResolveSimpleUri");
            return CreateItemUri(itemUri.ShortUrl, true, false, "WCF:ItemResolveSimpleUri").ToString();
        }

        /// <summary>
        /// Moves a folder item under another parent (target level's repository table), then
        /// writes the master fields given like RepositoryModifyItem; returns the new item uri.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string RepositoryMoveItem(string sourceItemUri, string targetItemUri, List<NameValue> masterItemFields)
        {
            NorneniaUser user = CurrentNorneniaUser;
            ItemURI source = new ItemUriUtil(sourceItemUri).VerifyNoLink("WCF:RepositoryMoveItem").OriginalItemURI("WCF:RepositoryMoveItem");
            ItemURI target = new ItemUriUtil(targetItemUri).OriginalItemURI("WCF:RepositoryMoveItem");

            using (var securityManager = new SecurityManager())
            {
                securityManager.AuthorizeFolder(user, source, FolderAcl.Delete, null);
                securityManager.AuthorizeFolder(user, target, FolderAcl.Create, null);
            }

            HierarchyModule.HierarchyModule.Instance.RepositoryMoveItem(user, source, target, null, null);
            string movedUri = source.ShortUrl;
            if (masterItemFields != null && masterItemFields.Count > 0)
            {
                movedUri = RepositoryModifyItem(movedUri, masterItemFields);
            }
            return movedUri;
        }

        /// <summary>The number of items below the item (its sub-level rows).</summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public int RepositoryLevelCountItem(string itemUri)
        {
            ItemURI uri = CreateItemUri(new ItemUriUtil(itemUri).OriginalItemUri("WCF:RepositoryLevelCountItem"), true, false, "WCF:RepositoryLevelCountItem");
            return workplace.searchenginemodule.SearchEngineModule.GetServices().RepositoryLevelCountItem(uri);
        }

        /// <summary>
        /// Files the documents (text uris or EIDs) into the target folder as links; documents
        /// already in the folder are skipped.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void RepositoryPublishDocuments(string targetItemUri, List<string> sourceDocTextUris)
        {
            if (sourceDocTextUris == null || sourceDocTextUris.Count == 0)
            {
                return;
            }
            NorneniaUser user = CurrentNorneniaUser;
            ItemURI target = CreateItemUri(new ItemUriUtil(targetItemUri).OriginalItemUri("WCF:RepositoryPublishDocuments"), true, false, "WCF:RepositoryPublishDocuments");
            using (var securityManager = new SecurityManager())
            {
                securityManager.AuthorizeFolder(user, target, FolderAcl.Create, null);
            }

            var eids = new List<string>();
            foreach (string sourceUri in sourceDocTextUris)
            {
                ItemURI docUri = new ItemUriUtil(sourceUri).VerifyDocument("WCF:RepositoryPublishDocuments").OriginalItemURI("WCF:RepositoryPublishDocuments");
                eids.Add(docUri.Eid.TextEid);
            }
            HierarchyModule.HierarchyModule.Instance.InsertDocumentToHierarchy(user, target, eids, null, null, true, false);
        }

        #endregion

        #region Search box forms

        /// <summary>The current user's search forms, split into private and public forms.</summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public AllSearchFormsSummariesDTO GetAllSearchFormsSummaries()
        {
            NorneniaUser user = CurrentNorneniaUser;
            var result = new AllSearchFormsSummariesDTO();
            var forms = workplace.searchboxmodule.SearchBoxModule.GetServices().GetSearchForms(user.Id);
            foreach (SearchFormInfo info in forms ?? new List<SearchFormInfo>())
            {
                var dto = new SearchFormSummaryDTO(info);
                // Forms not bound to a hierarchy (HierarchyID 0) are the tenant's public forms.
                if (info.HierarchyID == 0)
                {
                    result.PublicForms.Add(dto);
                }
                else
                {
                    result.PrivateForms.Add(dto);
                }
            }
            return result;
        }

        /// <summary>The search form of a search form uri (its id is the item id of the uri).</summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public SearchFormData GetSearchForm(string textUri)
        {
            ItemURI uri = new ItemURI(textUri);
            SearchForm form = workplace.searchboxmodule.SearchBoxModule.GetServices().GetSearchForm(uri.SearchFormId);
            return form?.GetNorneniaForm();
        }

        /// <summary>The document form of the repository behind an item uri.</summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public BaseFormData GetItemForm(string textUri)
        {
            NorneniaUser user = CurrentNorneniaUser;
            ItemURI uri = CreateItemUri(new ItemUriUtil(textUri).OriginalItemUri("WCF:GetItemForm"), true, false, "WCF:GetItemForm");
            HierarchyModule.HierarchyLevel level = HierarchyModule.HierarchyModule.GetServices().GetHierarchyLevel(uri.HierarchyID, uri.LevelID);
            int repositoryId = level?.Repository?.repositoryID ?? 0;
            SearchForm form = workplace.searchboxmodule.SearchBoxModule.GetServices().GetSearchForm(user.Id, repositoryId, "", FormType2.Document);
            return form?.GetNorneniaForm();
        }

        #endregion
    }
}
