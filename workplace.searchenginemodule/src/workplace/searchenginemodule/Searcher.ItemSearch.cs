/*
 * Builds SQL text for item searches over a folder hierarchy and collects the sites a user can
 * administer. BuildItemQuery picks a security column, has BuildSecurityFilter build the select
 * list, and stores that list in the shared ItemFields member. It then joins the current level's
 * tables and adds the caller's WHERE fragments, a document-level subquery from GetDocumentContent
 * and per-level conditions for doc-type searches. ListAdministrableSites groups sites by archive
 * and runs CollectAdministrableItems on one connection per archive. GetFolderContent is an
 * overload that fills in default search arguments.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Nornenia.API;
using Nornenia.API.Result;
using Nornenia.Archive.API;
using Nornenia.Archive.Common;
using Nornenia.Common;
using Nornenia.DB; using static Nornenia.DB.DBAccess;
using Nornenia.Forms;
using Nornenia.Security;
using Nornenia.Unify.Common;
using SearchBoxCommon;
using HierarchyCommon;
using HierarchyModule;
using wpcommon;
using App.Common;

namespace workplace.searchenginemodule
{
    public partial class Searcher
    {
        #region Item search methodes
        /// <summary>
        /// Returns SQL text without running it, so the order of the appends decides whether WHERE
        /// and AND land in valid places. The document subquery is added only when descendantLevel
        /// is the document level of documentLevel. The per-level conditions are added only when
        /// isDocTypeSearch is true.
        /// </summary>
        private string BuildItemQuery(SearchContent content, Repository levelRepository, HierarchyLevel currentLevel, string inPFindView, bool itemFound, string userId, HierarchyLevel documentLevel, string statementSqlExpression, string selectWhere, bool isPaging, SearchFormControls controls, string docListSelectListIn, ItemURI selectedHierarchyItem, string fullTextDocListSearchStmt, bool secureSearch, int currentUserId,
            HierarchyLevel descendantLevel, bool isDocTypeSearch, List<CmdParameterInfo> selectParams)
        {
            string statement = "";
            string column = "";
            // In RepositoryOwnership mode the column comes from the ancestor level, so
            // AncestorLevel must not be null there. In either branch the level name is used when
            // the repository has an ACL id column, and the permission table alias is used when it
            // does not.
            if (currentLevel.Repository.SecurityMode == RepositorySecurityMode.RepositoryOwnership)
            {
                column = (currentLevel.AncestorLevel.Repository.AclIdColumnExists) ? currentLevel.AncestorLevel.LevelName : currentLevel.AncestorLevel.PermissionTableAlias;
            }
            else
            {
                column = (currentLevel.Repository.AclIdColumnExists) ? currentLevel.LevelName : currentLevel.PermissionTableAlias;
            }
            // inPFindView is passed as the starting text and documentLevel.UriPath as the provider
            // constraint. ItemFields is overwritten on every call and is read on the next line.
            ItemFields = BuildSecurityFilter(levelRepository, inPFindView, secureSearch, itemFound, currentUserId, documentLevel.UriPath, column, userId);

            // The hint text is placed straight after SELECT. A descendant level's hint replaces it
            // only when that repository sets OverrideAncestorHint.
            string queryHint = levelRepository.ExtendedProperty.OracleHint;
            if (descendantLevel != null)
            {
                if (descendantLevel.Repository.ExtendedProperty.OverrideAncestorHint)
                {
                    queryHint = descendantLevel.Repository.ExtendedProperty.OracleHint;
                }
            }
            // InnerJoinTables and InnerJoinCondition are joined with no separator, so their own
            // text must carry any spacing it needs.
            statement = "SELECT " + queryHint + ItemFields + " \r\nFROM " + currentLevel.InnerJoinTables + currentLevel.InnerJoinCondition;
            // WHERE is written only for a non-empty selectWhere, and later fragments depend on
            // this when they choose their connector.
            statement += (selectWhere == "") ? "" : " \r\nWHERE " + selectWhere;

            if (controls.searchFormControls.Count > 0)
            {
                // statementSqlExpression is appended as it is, and only when form controls exist,
                // so it must bring its own AND or WHERE.
                statement += " \r\n" + ((statementSqlExpression == "") ? "" : statementSqlExpression);
            }

            if (docListSelectListIn.Trim() != "")
            {
                // No AND is put in front when the trimmed statement so far ends with WHERE, which
                // avoids the text "WHERE AND".
                statement += ((statement.Trim().EndsWith("WHERE")) ? "" : " \r\nAND ") + docListSelectListIn;
            }

            if (descendantLevel != null)
            {
                if (documentLevel.HasDocumentLevel)
                {
                    if (descendantLevel.LevelID == documentLevel.DocumentLevel.LevelID)
                    {
                        DataSet kidsDS = null;
                        string statusString = "";
                        bool executeStmt = false;
                        HierarchyInfo hierarchyInfo = HierarchyModule.HierarchyModule.Instance.GetHierarchy(selectedHierarchyItem.HierarchyID);

                        Nornenia.API.Result.DocumentResult documentResult = null;
                        Nornenia.API.Result.ObjectPosition itemPosition = null;
                        int totalDocumentResultCount;
                        List<Nornenia.Archive.SearchParam> searchParams = null;
                        // Called with executeStmt false and a null dataset so that it returns only
                        // the document SQL. The result, position and count outputs are not used
                        // here, and the caller's selectParams list is passed along.
                        string documentStatement = GetDocumentContent(documentLevel.DocumentLevel, kidsDS, out statusString, executeStmt, false, null, true, true, selectParams, out documentResult, 0, DocumentSearchAction.GetDocuments, searchParams, out itemPosition, out totalDocumentResultCount);
                        // GetClauseConnector looks at the statement so far to choose the connector
                        // that goes before the document condition.
                        statement += GetClauseConnector(statement);
                        Repository docRepository = descendantLevel.Repository;
                        // Suppose the folder level is F with key ID and the document level is D
                        // with foreign key FID. The EXISTS variant adds "AND EXISTS (SELECT 1 FROM
                        // F WHERE F.ID = D.FID)" to the document SQL and inlines it. Otherwise the
                        // condition becomes "F.ID IN (document SQL)".
                        if (docRepository.ExtendedProperty.UseExistInDocumentSubSelect)
                        {
                            documentStatement += string.Format(@"
AND EXISTS
(
SELECT 1 FROM {0}
  WHERE {0}.{1} = {2}.{3}
)", documentLevel.LevelName, documentLevel.Repository.FirstPrimaryKey.ColumnName, documentLevel.DocumentLevel.LevelName, documentLevel.DocumentLevel.ForeignKey);

                            statement += string.Format(@"
    {0}
", documentStatement);
                        }
                        else
                        {
                            statement += string.Format(@"
    {0}.{1} IN ({2})
", documentLevel.LevelName, documentLevel.Repository.FirstPrimaryKey.ColumnName, documentStatement);
                        }

                    }
                }
            }
            HierarchyModule.Services hierarchyService = SearchEngineModule.GetHierarchyService();
            // The folder level tree is fetched on every call, even when isDocTypeSearch is false.
            HierarchyLevelList levelTree = hierarchyService.GetAllFolderHierarchyLevels(selectedHierarchyItem.HierarchyID);

            if (isDocTypeSearch)
            {
                string whereAggreagator = "";
                int x = 0;
                // Walks levelTree backwards from its last entry, currentLevel.Level times. For
                // example, with Count 5 and Level 2 it reads indices 4 and 3, so the tree needs at
                // least Level entries.
                while (x < currentLevel.Level)
                {
                    HierarchyLevel innerJoinLevel = levelTree[levelTree.Count - 1 - x];
                    Dictionary<string, string> tableAliases = null;
                    // The level name serves as the table alias, and the alias map that comes back
                    // is discarded. Empty results are skipped, so the text never has a dangling
                    // AND.
                    string whereStatement = BuildLevelColumnList(innerJoinLevel, innerJoinLevel.LevelName, "", out tableAliases);
                    if (!string.IsNullOrEmpty(whereStatement))
                    {
                        if (!string.IsNullOrEmpty(whereAggreagator))
                        {
                            whereAggreagator += " \r\nAND ";
                        }
                        whereAggreagator += whereStatement;
                    }
                    x += 1;
                }
                if (!string.IsNullOrEmpty(whereAggreagator))
                {
                    // AND is prepended with no check, so this relies on a WHERE clause already
                    // being in the statement.
                    statement += " \r\nAND " + whereAggreagator;
                }
            }
            return statement;
        }

        /// <summary>
        /// This method generates SQL statement for security mode defined for selected item repository/level.
        /// 0: Wse Basic security
        /// 1: Acl security
        /// 2: All members security
        /// 3: Advanced Acl security
        /// 4: Document Level Acl
        /// 5: Advanced Acl security with BasicAcl 
        /// </summary>
        private string BuildSecurityFilter(Repository currentRepository, string statement, bool secureSearch, bool itemFound, int currentUserId, string providerConstraint, string column, string selectedId)
        {
            // Starts from the given select text, and every branch adds nothing when itemFound is
            // true. Modes not tested here, such as RepositoryOwnership, return the text unchanged.
            // Each fragment ends with providerConstraint followed by " DESC ".
            string updatedStatement = statement;
            // WseBasic, Acl and NorneniaAdvanced share one branch. secureSearch takes precedence over
            // the repository-specific filters inside it.
            if (currentRepository.SecurityMode == RepositorySecurityMode.WseBasic ||
                currentRepository.SecurityMode == RepositorySecurityMode.Acl ||
                currentRepository.SecurityMode == RepositorySecurityMode.NorneniaAdvanced)
            {
                if (secureSearch)
                {
                    // With secureSearch set, the current user's numeric id is put at the front of
                    // the fragment.
                    updatedStatement += (itemFound) ? "" : " \r\nAND " + currentUserId.ToString() + StringDecoder.ReadString(9150) + providerConstraint + " DESC ";
                }
                else if (currentRepository.SecurityMode == RepositorySecurityMode.NorneniaAdvanced)
                {
                    // Unlike the other branches, this fragment is appended without a leading " AND
                    // ".
                    updatedStatement += (itemFound) ? "" : StringDecoder.ReadString(9254) + providerConstraint + " DESC ";
                }
                else if (currentRepository.AclIdColumnExists)
                {
                    updatedStatement += (itemFound) ? "" : " \r\nAND " + column + StringDecoder.ReadString(9323) + providerConstraint + " DESC ";
                }
                else
                {
                    // Used when there is no ACL id column, and here the column name appears twice
                    // in the fragment.
                    updatedStatement += (itemFound) ? "" : " \r\nAND " + column + StringDecoder.ReadString(9386) + column + StringDecoder.ReadString(9405) + providerConstraint + " DESC ";
                }
            }
            else if (currentRepository.SecurityMode == RepositorySecurityMode.AllMembersIsParticipant)
            {
                if (secureSearch)
                {
                    updatedStatement += (itemFound) ? "" : " \r\nAND " + currentUserId.ToString() + StringDecoder.ReadString(9150) + providerConstraint + " DESC ";
                }
                else
                {
                    // selectedId is the userId string that BuildItemQuery passes, rather than the
                    // numeric currentUserId.
                    updatedStatement += (itemFound) ? "" : " \r\nAND " + selectedId + StringDecoder.ReadString(9150) + providerConstraint + " DESC ";
                }
            }
            else if (currentRepository.SecurityMode == RepositorySecurityMode.NorneniaAdvancedWithBasicAclsOnLastLevel)
            {
                updatedStatement += ((itemFound) ? "" : StringDecoder.ReadString(9460) + providerConstraint + " DESC ");
            }
            else if (currentRepository.SecurityMode == RepositorySecurityMode.DocumentLevelAcl)
            {
                // The repository's defaultACLID takes the place of a user id.
                updatedStatement += (itemFound) ? "" : " \r\nAND " + currentRepository.defaultACLID.ToString() + StringDecoder.ReadString(9150) + providerConstraint + " DESC ";
            }

            return updatedStatement;
        }

        /// <summary>
        /// Returns an empty list when no site is Departmental or SiteArea. Other site types are
        /// skipped before any database work is done.
        /// </summary>
        public static List<ItemURI> ListAdministrableSites(NorneniaUser currentUser, List<SiteItem> siteItems)
        {
            List<ItemURI> siteIds = new List<ItemURI>();

            HierarchyModule.Services hierarchyServices = HierarchyModule.HierarchyModule.GetServices();
            Dictionary<short, List<HierarchyLevel>> levelsByArchives = new Dictionary<short, List<HierarchyLevel>>();

            foreach (SiteItem site in siteItems)
            {
                if (site.SiteType != HierarchySiteType.Departmental && site.SiteType != HierarchySiteType.SiteArea)
                    continue;

                HierarchyLevel rootLevel = hierarchyServices.GetRootHierarchyLevel(site.HierarchyId);
                HierarchyLevel levelForCheck = rootLevel.FolderLevel;
                // Grouping by the archive of the folder level's document repository means sites
                // that share an archive also share one connection below.
                short documentArchiveId = levelForCheck.DocumentLevel.Repository.archiveID;

                if (levelsByArchives.ContainsKey(documentArchiveId))
                {
                    levelsByArchives[documentArchiveId].Add(levelForCheck);
                }
                else
                {
                    levelsByArchives.Add(documentArchiveId, new List<HierarchyLevel>() { levelForCheck });
                }
            }

            foreach (short archiveId in levelsByArchives.Keys)
            {
                // The connection is disposed only after every level in that archive group has been
                // queried.
                using (NorneniaDBConnection archiveConnection = ConfigurationFileManager.CreateDbConnection(archiveId))
                {
                    foreach (HierarchyLevel hierarchyLevel in levelsByArchives[archiveId])
                    {
                        try
                        {
                            CollectAdministrableItems(currentUser, archiveConnection, hierarchyLevel, ref siteIds);
                        }
                        catch (Exception ex)
                        {
                            // A failure is logged and the loop moves on to the next level, and any
                            // ids added before the error stay in the list.
                            logger.Error(string.Format("Error at getting departmental sites! Searched departmental/sitearea id: '{0}'", hierarchyLevel.HierarchyID), ex);
                        }
                    }
                }
            }

            return siteIds;
        }

        /// <summary>
        /// Runs one query for the given level and appends one URI per returned row, built from the
        /// root site URI plus the level id and the item id.
        /// </summary>
        private static void CollectAdministrableItems(NorneniaUser currentUser, NorneniaDBConnection archiveConnection, HierarchyLevel hierarchyLevel, ref List<ItemURI> departmentalIdList)
        {
            ItemURI searchedRootSite = new ItemURI(hierarchyLevel.HierarchyID);

            using (NorneniaDBCommand command = archiveConnection.CreateCommand())
            {
                // The returned parameter name is kept because the person id appears twice in the
                // query text.
                string personIdParam = command.AddParameterIn("personId", DbType.Int32, currentUser.Id.Value);
                // Equals the number of FolderRights names minus 3. For example, an enum with 10
                // names gives 7, which is sent as a parameter.
                int managementRightsCount = Enum.GetNames(typeof(FolderRights)).Length - 3;

                // Values are bound as parameters, while the table name and schema prefix are
                // concatenated into the text directly.
                command.CommandText =
                    StringDecoder.ReadString(9644) + hierarchyLevel.FullTableName +
                    StringDecoder.ReadString(9886) + ConfigurationFileManager.NorneniaDbSchemaDot +
                    StringDecoder.ReadString(9975) + command.AddParameterIn(StringDecoder.ReadString(1055), DbType.Int32, 0) +
                    StringDecoder.ReadString(10287) + command.AddParameterIn(StringDecoder.ReadString(10384), DbType.Int32, 0) +
                    StringDecoder.ReadString(10403) + ConfigurationFileManager.NorneniaDbSchemaDot +
                    StringDecoder.ReadString(10629) + command.AddParameterIn(StringDecoder.ReadString(10777), DbType.Int32, HierarchyModule.HierarchyModule.FolderObjectTypeId) +
                    StringDecoder.ReadString(10804) + command.AddParameterIn(StringDecoder.ReadString(10911), DbType.Int32, ((ObjectACL)FolderAcl.CreateExternalUser).RightId) +
                    StringDecoder.ReadString(10928) + command.AddParameterIn(StringDecoder.ReadString(11148), DbType.Int32, 1) +
                    StringDecoder.ReadString(11169) + personIdParam +
                    StringDecoder.ReadString(11264) + command.AddParameterIn(StringDecoder.ReadString(11357), DbType.Int32, HierarchyModule.HierarchyModule.NorneniaWorldGroupId) +
                    StringDecoder.ReadString(11392) + ConfigurationFileManager.NorneniaDbSchemaDot +
                    StringDecoder.ReadString(11596) + personIdParam +
                    StringDecoder.ReadString(11675) + command.AddParameterIn(StringDecoder.ReadString(11905), DbType.Int32, managementRightsCount) +
                    StringDecoder.ReadString(11912);

                using (IDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Only the first column is read, and it is converted to int.
                        int administrableItemId = DBAccess.ConvertValue<int>(reader, 0);
                        departmentalIdList.Add(new ItemURI(searchedRootSite.AppendItemToUri(hierarchyLevel.LevelID, administrableItemId.ToString())));
                    }
                }
            }
        }

        /// <summary>
        /// Supplies FolderSearchAction.GetElements and null search parameters to the full overload.
        /// The item position and total count outputs are not returned.
        /// </summary>
        public string GetFolderContent(DataSet kidsDS, out string statusString, bool executeStmt, HierarchyLevel childDocLevel, string documentPath, string fullTextDocListSearchStmt, List<CmdParameterInfo> selectParams, bool isPaging, bool recursiveDocSearch, HierarchyLevel masterItemLevel, TraceInfo traceInfo, bool itemFound, out FolderResult folderResult, out List<DavHierarchyItem> webDavResult)
        {
            Nornenia.API.Result.ObjectPosition itemPosition = null;
            int totalResultCount = 0;
            List<Nornenia.Archive.SearchParam> searchParams = null;
            return GetFolderContent(kidsDS, out statusString, executeStmt, childDocLevel, documentPath, fullTextDocListSearchStmt, selectParams, isPaging, recursiveDocSearch, masterItemLevel, traceInfo, itemFound, out folderResult, out webDavResult, FolderSearchAction.GetElements, searchParams, out itemPosition, out totalResultCount);
        }
        #endregion
    }
}
