using System;
using System.Collections.Generic;

using System.Data;
using System.Linq;
using DB = Nornenia.DB;
using System.IO;
using System.Xml.Serialization;
using Nornenia.Unify.Common;
using wpcommon;
using Nornenia.DB; using static Nornenia.DB.DBAccess;
using Nornenia.API;
using Nornenia.Archive.API;
using log4net;
using workplace.plugin;
using Nornenia.Common;
using HierarchyModule;
using HierarchyCommon;
using Nornenia.Security;
using DocumentRights = Nornenia.Security.DocumentRights;
using inPoint.Fulltext.API;

namespace workplace.AccessControlModule
{
    public partial class AccessControlModule : IModuleModel
    {
        /// <summary>
        /// Change rights for access control list.
        /// </summary>
        /// <param name="currentUser">The current user.</param>
        /// <param name="aclId">Access control list.</param>
        /// <param name="rights">Rights to change.</param>
        /// <param name="connection">The connection to use (can be null).</param>
        /// <param name="transaction">The transaction to use (can be null).</param>
        /// <param name="checkFullTextChange">Check if the AclId was changed in the fulltext index.</param>
        public void ChangeAclRights_Internal(NorneniaUser currentUser, int aclId, List<AssignedRights> rights, NorneniaDBConnection connection = null, IDbTransaction transaction = null, bool checkFullTextChange = false)
        {
            using (DBContext dbContext = wpcommon.ConfigurationFileManager.CreateOrShareConnection(connection, transaction, true))
            {
                using (NorneniaDBCommandBuilder.Insert insert = _dataaccess.CmdInsertObjectModuleRights(dbContext.Connection, dbContext.Transaction))
                using (NorneniaDBCommand delete = _dataaccess.CmdDeleteObjectModuleRights(dbContext.Connection, dbContext.Transaction))
                {
                    // The index check runs before the delete because it compares the new rights
                    // against the rows still stored for this ACL.
                    if (checkFullTextChange)
                    {
                        if (ConfigurationFileManager.IndexElasticSearch)
                        {
                            int tenantId;
                            var differences = CheckForObjectChanges(aclId, rights, dbContext, out tenantId);
                            if (differences)
                            {

                                HierarchyModule.HierarchyModule.Instance.InsertFTRequest(new ItemURI(), false, IndexAction.AclChange, new IndexActionData() { AclId = aclId }, dbContext.Connection, dbContext.Transaction, tenantId);
                            }
                        }
                    }
                    // Cleanup
                    delete.SetParamValue(Scripts.Constants.AclIdParameter, aclId);
                    int deletedRows = delete.ExecuteNonQuery();
                    // Persist
                    insert.SetParamValue(Scripts.Constants.AclIdParameter, aclId);
                    foreach (AssignedRights item in rights)
                    {
                        // Zero means "not set" for the user and group ids and is stored as NULL.
                        if (item.UserId != 0)
                            insert.SetParamValue(Scripts.Constants.AclUserIdParameter, item.UserId);
                        else
                            insert.SetParamValue(Scripts.Constants.AclUserIdParameter, DBNull.Value);

                        if (item.GroupId != 0)
                            insert.SetParamValue(Scripts.Constants.AclGroupIdParameter, item.GroupId);
                        else
                            insert.SetParamValue(Scripts.Constants.AclGroupIdParameter, DBNull.Value);

                        if (item.FolderRights != null)
                        {
                            // FullControl expands into one row for every folder right, and any
                            // other entries in the same list are ignored.
                            if (item.FolderRights.Contains(FolderRights.FullControl))
                            {
                                foreach (FolderAcl writeableFolderRight in FolderAcl.GetAllFolderAcls())
                                {
                                    insert.SetParamValue(Scripts.Constants.AclRightIdParameter, writeableFolderRight.RightId);
                                    insert.SetParamValue(Scripts.Constants.AclLevelParameter, 1);
                                    int insertedRows = insert.Execute();
                                }
                            }
                            else
                            {
                                foreach (FolderRights folderRight in item.FolderRights)
                                {
                                    // Undefined has no right row and is skipped.
                                    if (folderRight == FolderRights.Undefined) continue;
                                    FolderAcl rightId = FolderAcl.GetFolderAcl(folderRight);
                                    insert.SetParamValue(Scripts.Constants.AclRightIdParameter, rightId.RightId);
                                    insert.SetParamValue(Scripts.Constants.AclLevelParameter, 1);
                                    int insertedRows = insert.Execute();
                                }
                            }
                        }

                        if (item.DocumentRights != null)
                        {
                            if (item.DocumentRights.Contains(DocumentRights.FullControl))
                            {
                                foreach (DocumentAcl writeableDocumentRight in DocumentAcl.GetAllDocumentAcls())
                                {
                                    insert.SetParamValue(Scripts.Constants.AclRightIdParameter, writeableDocumentRight.RightId);
                                    insert.SetParamValue(Scripts.Constants.AclLevelParameter, 1);
                                    insert.Execute();
                                }
                            }
                            else
                            {
                                foreach (DocumentRights documentRight in item.DocumentRights)
                                {
                                    if (documentRight == DocumentRights.Undefined) continue;
                                    DocumentAcl rightId = DocumentAcl.GetDocumentAcl(documentRight);
                                    insert.SetParamValue(Scripts.Constants.AclRightIdParameter, rightId.RightId);
                                    insert.SetParamValue(Scripts.Constants.AclLevelParameter, 1);
                                    insert.Execute();
                                }
                            }
                        }
                    }
                }
                // The last-modified stamp is written in the same transaction, so it is committed
                // or rolled back together with the rights.
                _dataaccess.UpdateACLLastModified(currentUser, dbContext.Connection, dbContext.Transaction, aclId);
                dbContext.Commit();
                // The security cache is cleared only after the commit, so it is not refilled from
                // the old rights.
                SecurityManager.CacheClearSecurity();
            }
        }

        /// <summary>
        /// Checks if the rights of the given Acl are different from the given rights
        /// </summary>
        /// <param name="aclId">Acl id</param>
        /// <param name="rights">new rights</param>
        /// <param name="dbContext">DBCotenxt for the opertion</param>
        /// <param name="tenantId">out param with the tenant id of the Acl</param>
        /// <returns></returns>
        private bool CheckForObjectChanges(int aclId, List<AssignedRights> rights, DBContext dbContext, out int tenantId)
        {
            using (var cmd = _dataaccess.CmdGetAccessControlListRead(dbContext.Connection, aclId))
            {
                tenantId = -1;
                // The comparison works on a copy because matched entries are removed from it while
                // reading.
                List<AssignedRights> rightsCopy = CopyAssignedRightsList(rights);
                cmd.Transaction = dbContext.Transaction;
                // Only the Read right ids are compared, so a change that touches only other rights
                // is not reported and queues no AclChanged request.
                int documentAclId = DocumentAcl.Read.RightId;
                int folderAclId = FolderAcl.Read.RightId;
                using (IDataReader dr = cmd.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        // Fill current table state
                        int userId = DB.DBAccess.ReadNumeric(dr, 0);
                        int groupId = DB.DBAccess.ReadNumeric(dr, 1);
                        int rightId = DB.DBAccess.ReadNumeric(dr, 2);
                        // The tenant id is taken from the first row read; all rows of one ACL are
                        // expected to share it.
                        if (tenantId == -1)
                        {
                            tenantId = DB.DBAccess.ReadNumeric(dr, 3);
                        }
                        if (rightId == documentAclId)
                        {
                            // Current assigned right is a document right
                            if (rightsCopy.RemoveAll(aright => aright.UserId == userId && aright.GroupId == groupId && aright.DocumentRights != null && aright.DocumentRights.Contains(DocumentRights.Read)) == 0)
                            {
                                logger.DebugFormat("Database structure differs from new structure. Return 'CheckForObjectChanges' = true. AclId {0}. Found userId {1}, groupId {2} with right {3} not in new list", aclId, userId, groupId, rightId);
                                return true;
                            }
                        }
                        else if (rightId == folderAclId)
                        {
                            // Current assigned right is a folder right
                            if (rightsCopy.RemoveAll(aright => aright.UserId == userId && aright.GroupId == groupId && aright.FolderRights != null && aright.FolderRights.Contains(FolderRights.Read)) == 0)
                            {
                                logger.DebugFormat("Database structure differs from new structure. Return 'CheckForObjectChanges' = true. AclId {0}. Found userId {1}, groupId {2} with right {3} not in new list", aclId, userId, groupId, rightId);
                                return true;
                            }
                        }
                    }
                }
                // tenantId not changed 
                if (tenantId == -1)
                {
                    tenantId = GetAcl(aclId).tenantId;
                }
                // If there are ACLs remaining in the copied list, we found something new that's in the new assignment list, and not in the current DB structure!
                if (rightsCopy.Count > 0)
                {
                    logger.DebugFormat("Database structure differs from new structure. Return 'CheckForObjectChanges' = true. AclId {0}. Remaining copied rights in list: {1}", aclId, rightsCopy.Count);

                    return true;
                }
            }
            logger.DebugFormat("Comparison with database structure. Return 'CheckForObjectChanges' = false. AclId {0}", aclId);

            return false;

        }

        /// <summary>
        /// Sets the order for rule IDs
        /// </summary>
        /// <param name="uri">uri of the repository containing the rule IDs.</param>
        /// <param name="ruleIdsInOrder">The new order for rule IDs.</param>
        /// <param name="connection">The connection to use (can be null).</param>
        /// <param name="transaction">The transaction to use (can be null).</param>
        /// <returns>True if there were changes. False if there where no changes</returns>
        /// <exception cref="ArgumentException">The URI specifies an EID.</exception>
        /// <exception cref="ArgumentException">The URI specifies a share.</exception>
        /// <exception cref="ArgumentException">The URI specifies a invalid hierarchy type.</exception>
        /// <exception cref="InvalidOperationException">Given <paramref name="ruleIdsInOrder"/> does not match stored rule IDs.</exception>
        public bool RepositorySetRulesOrder(ItemURI uri, int[] ruleIdsInOrder, NorneniaDBConnection connection = null, IDbTransaction transaction = null)
        {
            // Throws unless the URI names a structure repository and the given ids are exactly the
            // stored volume rules of it.
            ValidateUriToRepository(uri, ruleIdsInOrder, connection, transaction);
            // An unchanged order returns false without writing anything.
            if (IsInSameOrder(uri, ruleIdsInOrder, connection, transaction))
            {
                // Nothing to do
                return false;
            }

            HierarchyLevel hierarchyLevel = HierarchyModule.HierarchyModule.GetServices().GetHierarchyLevel(uri.HierarchyID, uri.LevelID);
            bool hasChanges = false;

            // Execute
            using (var dbcontext = ConfigurationFileManager.CreateOrShareConnection(connection, transaction, true))
            using (var update = dbcontext.Connection.CreateUpdate(dbcontext.Transaction, hierarchyLevel.Repository.FullSecurityRuleTableName))
            using (var updateUpperRangeCheck = dbcontext.Connection.CreateUpdate(dbcontext.Transaction, hierarchyLevel.Repository.FullSecurityRuleTableName))
            {
                update.AddConditionEqual(Scripts.Constants.RepositoryIdParameter, DbType.Int32, Convert.ToInt32(uri.FirstPrimaryKeyAsString));
                // RuleId is set per loop pass; the zero here is only the initial parameter value.
                update.AddConditionEqual(Scripts.Constants.RuleIdParameter, DbType.Int32, 0);
                update.AddSet(Scripts.Constants.RuleOrderParameter, 0);

                // WARNING: We have to make sure, that the we only compare it against volume rules (repositoryRight == 3) and not against assigned rules!
                updateUpperRangeCheck.AddConditionEqual(Scripts.Constants.RepositoryIdParameter, DbType.Int32, Convert.ToInt32(uri.FirstPrimaryKeyAsString));
                updateUpperRangeCheck.AddConditionEqual(Scripts.Constants.RepositoryRightIdParameter, DbType.Int32, 3);
                updateUpperRangeCheck.AddSet(Scripts.Constants.RuleOrderParameter, 0);

                // Every volume rule of the repository is first set to Length + 1, for example 4
                // for three rules.
                updateUpperRangeCheck.SetParamValue(Scripts.Constants.RuleOrderParameter, ruleIdsInOrder.Length + 1);
                updateUpperRangeCheck.Execute();

                // Rule orders are one-based in the given sequence: for ids {7, 3, 9}, rule 7 gets
                // 1, rule 3 gets 2 and rule 9 gets 3.
                for (int i = 0; i < ruleIdsInOrder.Length; i++)
                {
                    int ruleId = ruleIdsInOrder[i];
                    update.SetParamValue(Scripts.Constants.RuleIdParameter, ruleId);
                    update.SetParamValue(Scripts.Constants.RuleOrderParameter, i + 1);

                    int affectedRows = update.Execute();

                    if (affectedRows > 0)
                    {
                        hasChanges = true;
                    }
                }

                // The commit takes effect only when this call owns the connection; with a shared
                // transaction the caller decides.
                dbcontext.Commit();
            }
            return hasChanges;
        }

        /// <summary>
        /// Validates parameters in "RepositorySetRulesOrder".
        /// exceptions on mistakes are thrown
        /// </summary>
        /// <param name="uri">Uti of repository to validate</param>
        /// <param name="ruleIdsInOrder">new order for rules</param>
        /// <param name="connection">The connection to use (can be null).</param>
        /// <param name="transaction">The transaction to use (can be null).</param>
        private void ValidateUriToRepository(ItemURI uri, int[] ruleIdsInOrder = null, NorneniaDBConnection connection = null, IDbTransaction transaction = null)
        {

            if (uri.HasEid)
            {
                throw new ArgumentException("URI should specify a hierarchy, but it specifies an eidentifier.");
            }

            if (uri.IsShare)
            {
                throw new ArgumentException("URI should specify a hierarchy, but it specifies a share.");
            }

            HierarchyInfo hierarchyInfo = HierarchyModule.HierarchyModule.GetServices().GetHierarchy(uri.HierarchyID);
            // Only structure hierarchies whose site type is File or Database are accepted as
            // repositories.
            if (hierarchyInfo.hierarchyType != HierarchyType.Structure || (hierarchyInfo.siteType != HierarchySiteType.File && hierarchyInfo.siteType != HierarchySiteType.Database))
            {
                throw new ArgumentException($"The hierarchy identifier refers to a hierarchy ({hierarchyInfo.hierarchyID}) which is not a structure/repository.");
            }

            if (!AreRightsRulesEqual(uri, ruleIdsInOrder, connection, transaction))
            {
                throw new InvalidOperationException(@"Given 'ruleIdsInOrder' does not match stored rule IDs.");
            }
        }

        /// <summary>
        /// Check if all rules from a repository are in a given new order
        /// </summary>
        /// <param name="uri">Uri of repository</param>
        /// <param name="ruleIdsInOrder">new order for rules</param>
        /// <param name="connection">The connection to use (can be null).</param>
        /// <param name="transaction">The transaction to use (can be null).</param>
        /// <returns></returns>
        private bool AreRightsRulesEqual(ItemURI uri, int[] ruleIdsInOrder, NorneniaDBConnection connection = null, IDbTransaction transaction = null)
        {
            HierarchyLevel hierarchyLevel = HierarchyModule.HierarchyModule.GetServices().GetHierarchyLevel(uri.HierarchyID, uri.LevelID);
            using (var dbcontext = ConfigurationFileManager.CreateOrShareConnection(connection, transaction, true))
            using (var cmdCount = dbcontext.Connection.CreateCommand(dbcontext.Transaction))
            using (var cmdCountVolume = dbcontext.Connection.CreateCommand(dbcontext.Transaction))
            {
                // Counts the volume rules (repository right 3) whose ids appear in the given list.
                cmdCount.CommandText = $@"SELECT COUNT(*) FROM {hierarchyLevel.Repository.FullSecurityRuleTableName} WHERE {cmdCount.AddParameterIn(Scripts.Constants.RepositoryIdParameter, DbType.Int32, Convert.ToInt32(uri.FirstPrimaryKeyAsString))} AND RuleId {DBUtility.GetListConditionForIN<int>(dbcontext.Connection, dbcontext.Transaction, ruleIdsInOrder)} AND {cmdCount.AddParameterIn(Scripts.Constants.RepositoryRightIdParameter, DbType.Int32, 3)};";

                int itemCount = System.Convert.ToInt32(cmdCount.ExecuteScalar());

                // Counts all volume rules of the repository, whatever their ids.
                cmdCountVolume.CommandText = $@"SELECT COUNT(*) FROM {hierarchyLevel.Repository.FullSecurityRuleTableName} WHERE {cmdCountVolume.AddParameterIn(Scripts.Constants.RepositoryIdParameter, DbType.Int32, Convert.ToInt32(uri.FirstPrimaryKeyAsString))} AND {cmdCountVolume.AddParameterIn(Scripts.Constants.RepositoryRightIdParameter, DbType.Int32, 3)};";

                int itemVolumeCount = System.Convert.ToInt32(cmdCountVolume.ExecuteScalar());


                // Both counts must equal the list length, so the list must hold every volume rule
                // and no unknown id; with the ids matched in SQL this also means no duplicates. A
                // null list fails.
                return ruleIdsInOrder != null && ruleIdsInOrder.Length == itemCount && ruleIdsInOrder.Length == itemVolumeCount;
            }
        }

        /// <summary>
        /// Checks if the assigned order of rule Ids is in the correct order
        /// </summary>
        /// <param name="uri">uri of repository</param>
        /// <param name="ruleIdsInOrder">new order for rules</param>
        /// <param name="connection">The connection to use (can be null).</param>
        /// <param name="transaction">The transaction to use (can be null).</param>
        /// <returns></returns>
        private bool IsInSameOrder(ItemURI uri, int[] ruleIdsInOrder, NorneniaDBConnection connection = null, IDbTransaction transaction = null)
        {
            HierarchyLevel hierarchyLevel = HierarchyModule.HierarchyModule.GetServices().GetHierarchyLevel(uri.HierarchyID, uri.LevelID);
            List<int> ruleIdsInDb = new List<int>();
            using (var dbcontext = ConfigurationFileManager.CreateOrShareConnection(connection, transaction, true))
            using (var cmd = dbcontext.Connection.CreateCommand(dbcontext.Transaction))
            {
                // Rows with the same RuleOrder are ordered by SqlRuleID, so the stored order read
                // here is deterministic.
                cmd.CommandText = $@"SELECT RuleId FROM {hierarchyLevel.Repository.FullSecurityRuleTableName} WHERE {cmd.AddParameterIn(Scripts.Constants.RepositoryIdParameter, DbType.Int32, Convert.ToInt32(uri.FirstPrimaryKeyAsString))} AND RuleId {DBUtility.GetListConditionForIN<int>(dbcontext.Connection, dbcontext.Transaction, ruleIdsInOrder)} AND {cmd.AddParameterIn(Scripts.Constants.RepositoryRightIdParameter, DbType.Int32, 3)} Order by RuleOrder, SqlRuleID;";
                using (IDataReader dr = cmd.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        // Fill current table state
                        ruleIdsInDb.Add(DB.DBAccess.ReadNumeric(dr, 0));
                    }
                }
                // The stored ids must match the given ids in both sequence and length to count as
                // already in order.
                return ruleIdsInOrder.SequenceEqual(ruleIdsInDb.ToArray());
            }
        }
    }
}
