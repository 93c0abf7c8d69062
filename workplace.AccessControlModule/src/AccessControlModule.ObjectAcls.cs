/*
 * Assigns an ACL to a folder or document and, depending on the hierarchy's propagation flags and
 * the caller's overwrite choice, pushes it down to descendant folders and documents.
 * AssignACLToObject picks the path. SaveAclRecursive first collects the distinct ACL ids found
 * below the object, then resets the object, points the descendants at the inherit-from-parent
 * default, updates documents in batches and re-evaluates them. Last, for each collected id, it
 * tries the cleanup in ConvertDocumentsToInheritAclInTheSameContainer. All steps run on one
 * connection and transaction handed down by the caller, and the security cache for the uri is
 * cleared. GetRightsFromReader folds sorted reader rows into one AssignedRights per user or group.
 */
namespace workplace.AccessControlModule
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;

    using log4net;

    using Nornenia.API;
    using Nornenia.DB; using static Nornenia.DB.DBAccess;
    using Nornenia.Security;
    using DocumentRights = Nornenia.Security.DocumentRights;
    using Nornenia.Unify.Common;

    using workplace.AccessControlCommon;
    using workplace.plugin;

    /// <summary>
    /// Access control module that provides access control data.
    /// </summary>
    public partial class AccessControlModule : IModuleModel
    {
        /// <summary>
        /// Asssign ACL to object (if eid passed, then it is assumed that the object is document, else it is folder). 
        /// This method will look into the hierarchy to determine if propagation is turned on and it will assign the ACL recursively
        /// to all children objects in the case.
        /// </summary>
        /// <param name="currentUser"></param>
        /// <param name="uri"></param>
        /// <param name="newAclId"></param>
        /// <param name="overwriteChildAcls"></param>
        /// <param name="connection"></param>
        /// <param name="transaction"></param>
        public void AssignACLToObject(
            NorneniaUser currentUser,
            ItemURI uri,
            int newAclId,
            bool overwriteChildAcls,
            bool changeCurrentACL,
            Nornenia.DB.DBAccess.NorneniaDBConnection connection,
            IDbTransaction transaction)
        {
            // The Recursive flags of the hierarchy and of this level decide whether a folder
            // assignment propagates. Either flag being set is enough.
            var HierarchyInfo = HierarchyModule.HierarchyModule.GetServices().GetHierarchy(uri.HierarchyID);
            var HierarchyLevelInfo = HierarchyModule.HierarchyModule.GetServices().GetHierarchyLevel(uri.HierarchyID, uri.LevelID);

            // The shared context commits once, at the end of the using block, after every branch
            // below has run on its connection.
            using (var context = wpcommon.ConfigurationFileManager.CreateOrShareConnection(connection, transaction, true))
            {
                // A uri with an eid is a document. Only changeCurrentACL matters there;
                // overwriteChildAcls is ignored because documents have no children.
                if (uri.HasEid)
                {
                    // assign ACL on the document. 
                    if (changeCurrentACL)
                    {
                        // Here the caller's connection and transaction are passed, not
                        // context.Connection, so ResetACLOnObject opens or shares its own context
                        // from them.
                        ResetACLOnObject(currentUser, uri, newAclId, AclAssignmentType.Normal, connection, transaction);
                    }
                }
                else
                {
                    // assign acl on the current node
                    if (HierarchyInfo.Recursive || HierarchyLevelInfo.Recursive)
                    {
                        // if propagation is on, then just call the method SaveAclRecursive
                        SaveAclRecursive(currentUser, uri, HierarchyLevelInfo, _dataaccess.aclIdFieldName, newAclId, overwriteChildAcls, changeCurrentACL, context.Connection, context.Transaction);
                    }
                    else
                    {
                        // Non-recursive folder path. The object itself is changed only when asked,
                        // and item-level security rules are always deleted afterwards.
                        if (changeCurrentACL)
                        {
                            ResetACLOnObject(currentUser, uri, newAclId, AclAssignmentType.Normal, connection, transaction);
                        }
                        // remove item assignment overrides as we are overriding all security assignments
                        RepositoryDeleteAllItemSecurityRules(uri, connection, transaction);
                        // propagation is off, but if overwrite is on, then as a minimum we need to 
                        if (overwriteChildAcls)
                        {
                            // update the ACL on child folders, if there are any
                            if (HierarchyLevelInfo.HasFolderLevel)
                            {
                                // Child folders are updated only when the folder level is itself
                                // recursive. Otherwise overwriteChildAcls has no further effect on
                                // this path.
                                if (HierarchyLevelInfo.FolderLevel.Recursive)
                                {
                                    // The folder level's repository may lack the normal ACL
                                    // column. In that case the desModel ACL column is written
                                    // instead.
                                    var aclIdColumn = HierarchyLevelInfo.FolderLevel.Repository.repositoryFieldList.Contains(_dataaccess.aclIdFieldName) ? _dataaccess.aclIdFieldName : _dataaccess.desModelAclIdFieldName;
                                    SaveAclRecursive(currentUser, uri, HierarchyLevelInfo.FolderLevel, aclIdColumn, newAclId, overwriteChildAcls, changeCurrentACL, context.Connection, context.Transaction);
                                }
                            }
                        }
                    }
                }
                // The cache is cleared before the commit, so a reader between these two calls may
                // reload the uncommitted state.
                SecurityManager.CacheClearSecurity(uri);
                context.Commit();
            }
        }

        /// <summary>
        /// Checks whether documents and child folders under one container still use ACLs of their
        /// own. If none are found, it runs the prepared delete for that container. Otherwise it
        /// logs and leaves the rows alone. The command s and the delete query are owned by the
        /// caller and reused across calls.
        /// </summary>
        private void ConvertDocumentsToInheritAclInTheSameContainer(int parentContainerId, NorneniaDBConnection context, IDbTransaction transaction, NorneniaDBCommand s, NorneniaDBCommandBuilder.Delete query, string parameterName)
        {
            // Negative ids are skipped without touching the database.
            if (parentContainerId < 0)
            {
                return;
            }
            // The same message is used both for the early-out warnings and for the logged
            // integrity violation.
            var message = string.Format("Cant remove document(s) ACL in the same container (Id={0}) because ACL are assigned in one of the children.", parentContainerId);

            // The :parentId value is bound once and shared by every query that s runs below.
            s.SetParamValue(_dataaccess.prsParentId, parentContainerId);

            // Document and description repositories are checked together. AddRange mutates the
            // list returned by the first call.
            var documentRepositories = HierarchyModule.HierarchyModule.GetServices().GetRepositories(HierarchyCommon.RepositoryObjectType.Document);
            documentRepositories.AddRange(HierarchyModule.HierarchyModule.GetServices().GetRepositories(HierarchyCommon.RepositoryObjectType.Description));

            // Template_ACLs repositories all resolve to the same rule-permissions table, so only
            // the first one is queried and the others are skipped.
            int aclRepositoriesCounter = 0;
            foreach (var repository in documentRepositories)
            {
                var inClause = string.Empty;
                if (repository.SecurityMode == HierarchyCommon.RepositorySecurityMode.Template_ACLs)
                {
                    ++aclRepositoriesCounter;
                    if (aclRepositoriesCounter > 1)
                    {
                        continue;
                    }
                    inClause = _dataaccess.norneniaRulePermissionsValues.TableName;
                }
                else
                {
                    var tableName = string.Empty;
                    if (repository.AclIdColumnExists)
                    {
                        // Model, description and anchor repositories keep their ACL column in the
                        // description table. Other types use the main table.
                        if (repository.repositoryObjectType == HierarchyCommon.RepositoryObjectType.Modell || repository.repositoryObjectType == HierarchyCommon.RepositoryObjectType.Description || repository.repositoryObjectType == HierarchyCommon.RepositoryObjectType.NORNENIA_Anchors)
                        {
                            tableName = repository.descTableName;
                        }
                        else
                        {
                            tableName = repository.tableName;
                        }
                    }
                    else if (!string.IsNullOrEmpty(repository.permissionTableName))
                    {
                        // A configured permission table is used only if it exists in the database.
                        // If it doesn't, the repository is skipped, because inClause stays empty.
                        if (context.TableExists(repository.owner, repository.permissionTableName, transaction))
                        {
                            tableName = repository.permissionTableName;
                        }
                    }
                    // A repository with neither an ACL column nor an existing permission table
                    // produces no query.
                    if (!string.IsNullOrEmpty(tableName))
                    {
                        inClause = repository.owner + "." + tableName;
                    }
                }
                if (!string.IsNullOrEmpty(inClause))
                {
                    // Groups the przParkingZone values of rows under the parent and keeps those
                    // not found in the named column. The first non-null scalar ends the method
                    // with a warning.
                    s.FormatCommandText(@"SELECT P.ACLId FROM (SELECT E.przParkingZone as ACLId FROM {0} E WHERE E.prsParentId=:parentId GROUP BY E.przParkingZone) P WHERE P.ACLId NOT IN (SELECT DocsInParent.{1} FROM ({0} DocsInParent WHERE DocsInParent.prsParentId=:parentId))", inClause, parameterName);
                    var aclId = s.ExecuteScalar();
                    if (aclId != null && aclId != DBNull.Value)
                    {
                        _log.Warn(message);
                        return;
                    }
                }
            }
            // Every folder-like tree table is checked in the same way. The sets table is added
            // only on MSSQL.
            var notExistInClauseForFolders = new List<string> { _dataaccess.FoldersInClause, _dataaccess.peFoldersInClause, _dataaccess.norneniaStructureTreeInClause, _dataaccess.norneniaRelationTreeInClause, _dataaccess.norneniaCompoundStructureTreeInClause, _dataaccess.norneniaCompoundRelationTreeInClause };
            if (wpcommon.ConfigurationFileManager.IsMSSQL)
            {
                notExistInClauseForFolders.Add(_dataaccess.norneniaSetsInClause);
            }
            foreach (var currentInClause in notExistInClauseForFolders)
            {
                // A child folder under the parent whose ACLId is not in the compared column blocks
                // the delete.
                s.FormatCommandText(@"SELECT OtherFolders.ACLId from {0} OtherFolders WHERE OtherFolders.prsParentId=:parentId AND OtherFolders.ACLId NOT IN (SELECT ChildFolders.{1} FROM ({0} ChildFolders WHERE ChildFolders.prsParentId=:parentId))", currentInClause, parameterName);
                var aclId = s.ExecuteScalar();
                if (aclId != null && aclId != DBNull.Value)
                {
                    _log.Warn(message);
                    return;
                }
            }
            //execute singleDeleteAcl.
            query.SetParamValue(_dataaccess.prsParentId, parentContainerId);
            // An integrity violation from the delete is logged as an error and swallowed, so the
            // surrounding transaction continues. Any other database error is rethrown.
            try
            {
                var retVal = query.Execute();
            }
            catch (NorneniaDBException sqlEx)
            {
                if (sqlEx.IsIntegrityViolationException())
                {
                    _log.Error(message);
                }
                else
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Propagates newAclId below a folder. With overwriteChildAcls it gathers the descendant
        /// ACL ids first, because the updates below overwrite them. The finally block then passes
        /// each gathered id to the cleanup, using command and singleDelete created here.
        /// </summary>
        private void SaveAclRecursive(NorneniaUser currentUser, ItemURI uri, HierarchyModule.HierarchyLevel hierarchyLevel, string aclIdColumnName, int newAclId, bool overwriteChildAcls, bool changeCurrentACL, NorneniaDBConnection connection, IDbTransaction transaction)
        {
            List<int> resultsList = new List<int>();

            using (var s = connection.CreateCommand(transaction))
            using (var singleDelete = connection.CreateDelete(transaction, wpcommon.ConfigurationFileManager.NorneniaDbSchemaDot + _dataaccess.tableFoldersName))
            using (var command = connection.CreateCommand(transaction))
            {
                // paramName is the name returned for the prsParentId parameter on command. The
                // cleanup uses it as the compared column in its queries.
                string paramName = string.Empty;
                try
                {
                    // The condition values of 0 are placeholders. The cleanup sets the real values
                    // before it executes.
                    singleDelete.AddConditionEqual(_dataaccess.prsParentId, DbType.Int32, 0);
                    paramName = command.AddParameterIn(_dataaccess.prsParentId, DbType.Int32, 0);
                    // The first primary key must parse as an Int32; Convert.ToInt32 throws
                    // otherwise.
                    var objectId = Convert.ToInt32(uri.FirstPrimaryKeyAsString);
                    if (overwriteChildAcls)
                    {
                        // collect the ACLs currently assigned below the object
                        string parentIdsInClause = string.Format("A.ID = {0}", s.AddParameterIn(_dataaccess.id, DbType.Int32, objectId));
                        // Rows that already hold newAclId are excluded, so they never reach the
                        // cleanup list.
                        string aclIdClause = string.Format("ChiFolder.ACLId <> {0}", s.AddParameterIn(_dataaccess.aclIdFieldName, DbType.Int32, newAclId));
                        // Oracle builds a recursive parent/child query. Other databases match
                        // descendants by prsPath prefix, which also matches the object itself,
                        // since its path LIKE its own path plus '%'.
                        if (connection.IsOracle)
                        {
                            string parentEidsInClause = s.BuildRecursiveCommandText(hierarchyLevel.FullTableName, parentIdsInClause, _dataaccess.id, _dataaccess.prsParentId, false, null, null, _dataaccess.prsParentId);
                            s.CommandText = "SELECT ChiFolder.ACLId FROM (" + parentEidsInClause + ") ChiFolder WHERE " + aclIdClause;
                        }
                        else
                        {
                            s.CommandText = string.Format("SELECT ChiFolder.ACLId FROM {0} ChiFolder INNER JOIN {0} A ON ChiFolder.prsPath LIKE A.prsPath + '%' AND {1} WHERE {2}", hierarchyLevel.FullTableName, parentIdsInClause, aclIdClause);
                        }

                        using (var reader = s.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                // Negative ACL ids are ignored and duplicates are dropped. For
                                // example, rows 5, 5, -1, 7 give [5, 7].
                                int oldParkingZone = ConvertValue<int>(reader, 0);
                                if (oldParkingZone >= 0)
                                {
                                    if (!resultsList.Contains(oldParkingZone))
                                    {
                                        resultsList.Add(oldParkingZone);
                                    }
                                }
                            }
                        }
                    }
                    if (changeCurrentACL)
                    {
                        // assign ACL on the current node
                        ResetACLOnObject(currentUser, uri, newAclId, AclAssignmentType.Normal, connection, transaction);
                    }
                    // Descendant folders are set to DefaultAclIdInheritedFromParent rather than
                    // newAclId, so they inherit from the object reset above.
                    if (overwriteChildAcls)
                    {
                        // update ACL on all children, update aclId to default
                        using (var cmd = _dataaccess.CmdUpdateChildFolderAclRecursively(uri, hierarchyLevel.Repository.tenantId, hierarchyLevel.FullTableName, aclIdColumnName, connection, transaction))
                        {
                            cmd.SetParamValue(_dataaccess.id, objectId);
                            cmd.SetParamValue(_dataaccess.aclIdFieldName, DefaultAclIdInheritedFromParent);
                            int res = cmd.ExecuteNonQuery();
                        }
                        // update all documents
                        SaveAclOnAllDocumentsRecursively(uri, hierarchyLevel, newAclId, connection, transaction);
                        ReevaluateDocumentsRecursively(uri, hierarchyLevel.Repository, connection, transaction);
                    }
                    // The finally block still runs here and on any exception, so the cleanup is
                    // attempted for every id collected before the failure.
                    return;
                }
                finally
                {
                    foreach (int res in resultsList)
                    {
                        ConvertDocumentsToInheritAclInTheSameContainer(res, connection, transaction, command, singleDelete, paramName);
                    }
                }
            }
        }

        /// <summary>
        /// Runs a per-site stored procedure that re-evaluates the documents below the uri's object,
        /// on the caller's transaction.
        /// </summary>
        private void ReevaluateDocumentsRecursively(ItemURI uri, HierarchyCommon.Repository repository, NorneniaDBConnection connection, IDbTransaction transaction)
        {
            HierarchyCommon.HierarchyInfo hiera = HierarchyModule.HierarchyModule.GetServices().GetHierarchy(uri.HierarchyID);
            // Only the NewNornenia and NewPE site types have the re-evaluation procedure; other sites
            // are skipped.
            if (hiera.siteType == HierarchySiteType.NewNornenia || hiera.siteType == HierarchySiteType.NewPE)
            {
                // only update attribute model on sites with new data model
                using (var cmd = connection.CreateCommand(transaction))
                {
                    // The procedure name is built from the repository owner and the site table
                    // prefix. For example, an owner dbo with prefix X gives
                    // dbo.NorneniaReevaluateDocuments_X_ByUri.
                    cmd.CommandText = string.Format("{0}.NorneniaReevaluateDocuments_{1}_ByUri", repository.owner, repository.GetSiteTableNamePrefix());
                    cmd.CommandType = CommandType.StoredProcedure;
                    // objectId holds the parameter name returned by AddParameterIn, not the key
                    // value.
                    var objectId = cmd.AddParameterIn(_dataaccess.id, DbType.Int32, Convert.ToInt32(uri.FirstPrimaryKeyAsString));
                    int returnValue = cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Reads every document id under the object, then re-evaluates them in batches, each
        /// committed in its own transaction rather than a caller's.
        /// </summary>
        private void ReevaluateDocumentsInBatches(ItemURI uri, bool attributeModelChanged, NorneniaDBConnection connection)
        {
            // With 12,000 ids, the offsets are 0, 5000 and 10000, giving batches of 5000, 5000 and
            // 2000 and three commits.
            int batchSize = 5000;
            var documentIds = new List<string>();
            var hierarchyLevel = HierarchyModule.HierarchyModule.GetServices().GetHierarchyLevel(uri.HierarchyID, uri.LevelID);
            int objectId = Convert.ToInt32(uri.FirstPrimaryKeyAsString);
            var primaryKey = hierarchyLevel.Repository.FirstPrimaryKey;

            // The select runs with a null transaction, outside any batch transaction.
            using (var select = connection.CreateSelect(null, -1, _dataaccess.docIdColumnName, hierarchyLevel.DocumentLevel.Repository.fullTableName, primaryKey.ColumnName, objectId))
            using (var command = connection.CreateCommand(null))
            {
                // The timeout is raised to at least 3600 seconds but never lowered.
                command.CommandTimeout = Math.Max(command.CommandTimeout, 3600);
                string objectIdParameter = command.AddParameterIn(primaryKey.ColumnName, primaryKey.DbType, objectId);
                string attributeModelChangedParameter = command.AddParameterIn(_dataaccess.attributeModelChanged, DbType.Boolean, attributeModelChanged);

                using (var reader = select.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Document ids are read as strings, and all of them are held in memory
                        // before batching starts.
                        documentIds.Add(reader.GetString(0));
                    }
                }

                // every batch is reevaluated in its own transaction
                for (int offset = 0; offset < documentIds.Count; offset += batchSize)
                {
                    var batch = documentIds.Skip(offset).Take(batchSize).ToArray();
                    using (var batchTransaction = connection.BeginTransaction())
                    {
                        string inCondition = wpcommon.DBUtility.GetListConditionForIN(connection, batchTransaction, batch);
                        // The SQL template receives the object-id parameter name, the IN list for
                        // this batch and the attribute-model parameter name, as {0}, {1} and {2}.
                        command.CommandText = string.Format(_dataaccess.ReevaluateDocumentsSQL(hierarchyLevel, uri, connection), objectIdParameter, inCondition, attributeModelChangedParameter);
                        // The same command object is re-pointed at each new batch transaction.
                        command.Transaction = batchTransaction;
                        int result = command.ExecuteNonQuery();
                        // Batches that are already committed stay committed if a later batch
                        // throws.
                        batchTransaction.Commit();
                    }
                }
            }
        }

        /// <summary>
        /// Repeatedly runs a batched update that points the documents under the object at the
        /// inherit-from-parent default. The loop goes on until the command reports that no more
        /// work remains.
        /// </summary>
        private void SaveAclOnAllDocumentsRecursively(ItemURI uri, HierarchyModule.HierarchyLevel hierarchyLevel, int newAclId, NorneniaDBConnection connection, IDbTransaction transaction)
        {
            // The batch size is passed into the command builder, which decides how each execution
            // limits its rows.
            int BatchSize = 10000;

            using (var cmdSaveAcl = _dataaccess.CmdUpdateDocumentAclRecursively(hierarchyLevel, uri, BatchSize, connection, transaction))
            {
                cmdSaveAcl.SetParamValue(_dataaccess.id, Convert.ToInt32(uri.FirstPrimaryKeyAsString));
                cmdSaveAcl.SetParamValue(_dataaccess.aclIdFieldName, DefaultAclIdInheritedFromParent);
                // The timeout is raised to at least 3600 seconds for each batch execution.
                cmdSaveAcl.CommandTimeout = Math.Max(cmdSaveAcl.CommandTimeout, 3600);

                // The loop continues while the Count output parameter converts to true. A null or
                // false value stops it, through the default of false.
                bool finished = true;
                while (finished)
                {
                    int retVal = cmdSaveAcl.ExecuteNonQuery();

                    finished = ConvertValue<bool>(cmdSaveAcl.GetParameterValueEx(_dataaccess.Count), false);
                }
            }
        }

        /// <summary>
        /// Sets the ACL of a document (if the uri holds an eid) or of the object identified by the uri.
        /// For the object, only records without an assignment type or with a semi-manual assignment are changed.
        /// </summary>
        /// <param name="currentUser"></param>
        /// <param name="uri"></param>
        /// <param name="newAclId"></param>
        /// <param name="aclAssignmentType"> 
        /// 
        /// </param>
        /// <param name="connection"></param>
        /// <param name="transaction"></param>
        public void ResetACLOnObject(NorneniaUser currentUser, ItemURI uri, int newAclId, AclAssignmentType aclAssignmentType, NorneniaDBConnection connection, IDbTransaction transaction)
        {
            // Updates a single object's ACL inside a shared or new context, commits, and then
            // clears the cached security for the uri.
            using (var context = wpcommon.ConfigurationFileManager.CreateOrShareConnection(connection, transaction, true))
            {
                var HierarchyInfo = HierarchyModule.HierarchyModule.GetServices().GetHierarchy(uri.HierarchyID);
                var HierarchyLevelInfo = HierarchyModule.HierarchyModule.GetServices().GetHierarchyLevel(uri.HierarchyID, uri.LevelID);

                if (uri.HasEid)
                {
                    // For a document, the level is swapped for its document level, and that
                    // level's description table is updated by doc id.
                    HierarchyLevelInfo = HierarchyLevelInfo.DocumentLevel;
                    // Validates the eid and document repository in the uri before anything is
                    // written.
                    HierarchyModule.HierarchyModule.GetServices().CheckEidAndDocumentRepositoryinUri(uri);
                    using (var command = _dataaccess.CmdUpdateDocumentAcl(HierarchyLevelInfo.Repository.fullDescTableName, aclAssignmentType, context.Connection, context.Transaction))
                    {
                        command.SetParamValue(_dataaccess.docIdColumnName, uri.Eid.DocID);
                        command.SetParamValue(_dataaccess.aclIdFieldName, newAclId);
                        var result = command.ExecuteNonQuery();
                    }
                }
                else
                {
                    // Each typed primary key value becomes an equality condition, so only the row
                    // identified by the uri is targeted.
                    var uriList = HierarchyModule.HierarchyModule.GetServices().GetTypedPrimaryKeyValuesForUri(uri, false, true, false);

                    using (NorneniaDBCommandBuilder.Update query = context.Connection.CreateUpdate(context.Transaction, HierarchyLevelInfo.Repository.fullTableName))
                    {
                        query.AddSet(_dataaccess.aclIdFieldName, DbType.Int32, newAclId);
                        // The docType column stores the assignment type that comes with the new
                        // ACL.
                        query.AddSet(_dataaccess.docType, DbType.Int32, (int)aclAssignmentType);
                        foreach (var item in uriList)
                        {
                            query.AddConditionEqual(item.Name, item.DbType, item.Value);
                        }
                        // Only rows with no assignment type or a SemiManual one are changed. Rows
                        // of any other type keep their ACL.
                        query.AddConditionString(string.Format("{0} IS NULL OR {0} = {1}", _dataaccess.docType, (int)AclAssignmentType.SemiManual));
                        int result = query.Execute();
                    }
                }

                // Unlike AssignACLToObject, this commits first and clears the cache afterwards.
                context.Commit();
                SecurityManager.CacheClearSecurity(uri);
            }
        }

        /// <summary>
        /// Expects rows ordered by the id column, because a new AssignedRights starts only when the
        /// id differs from the previous row. Each finished entry is appended to
        /// filteredAssignedRights.
        /// </summary>
        private void GetRightsFromReader(IDataReader reader, ref List<AssignedRights> filteredAssignedRights, string columnName, bool doNotCheckRights = false)
        {
            // comparedId starts at 0, so the first row with a nonzero id opens the first entry.
            int comparedId = 0;
            AssignedRights assignedRights = null;
            while (reader.Read())
            {
                int Id = ConvertValue<int>(reader, columnName);
                // For the ids 3, 3, 8, two entries are produced: one for 3 that holds both rows'
                // rights, and one for 8.
                if (comparedId != Id)
                {
                    if (assignedRights != null)
                        filteredAssignedRights.Add(assignedRights);

                    assignedRights = new AssignedRights();

                    // The column name decides whether the entry is a user or a group. Both display
                    // names are read from the userName column.
                    if (columnName == _dataaccess.userId)
                    {
                        assignedRights.UserId = Id;
                        assignedRights.UserDisplayName = ConvertValue<string>(reader, _dataaccess.userName);
                    }
                    else if (columnName == _dataaccess.groupId)
                    {
                        assignedRights.GroupId = Id;
                        assignedRights.GroupDisplayName = ConvertValue<string>(reader, _dataaccess.userName);
                    }
                }

                int systemObjectType = ConvertValue<int>(reader, _dataaccess.systemObjectType);
                // Only rows of ACL system-object type add rights. Other rows still advance the
                // grouping.
                if (systemObjectType == (int)SimpleSystemObjectType.SobjtAcl)
                {
                    int rights = ConvertValue<int>(reader, _dataaccess.rights);
                    int hierarchyTypeId = ConvertValue<int>(reader, _dataaccess.hierarchyTypeId);

                    // Folder rights are decoded only when doNotCheckRights is false. Document
                    // rights are always decoded.
                    if (hierarchyTypeId == FolderObjectId)
                    {
                        // if doNotCheckRights is set folderObject rights are not calculated.
                        if (!doNotCheckRights)
                        {
                            FolderRights folderRights = FolderAcl.GetFolderRights(rights);
                            assignedRights.FolderRights.Add(folderRights);
                        }
                    }
                    else if (hierarchyTypeId == DocumentObjectId)
                    {
                        DocumentRights documentRights = DocumentAcl.GetDocumentRights(rights);
                        assignedRights.DocumentRights.Add(documentRights);
                    }
                }

                comparedId = Id;
            }

            // The last group is added here, since the loop adds an entry only when the next id
            // appears.
            if (assignedRights != null)
                filteredAssignedRights.Add(assignedRights);
        }
    }
}
