/*
 * Exposes service operations that read and change access control on repository folders and
 * documents, and manage security rules tied to element formats or to single folders. Most
 * operations take the calling user, parse the item URI, open a connection and transaction,
 * authorize through a SecurityManager bound to that same connection and transaction, hand the
 * change to the AccessControlModule services with it, and commit only after every step has
 * returned. A URI with an Eid is handled as a document and one without as a folder, which picks
 * the document or folder ACL kinds. The public wrappers normalize the URI through ItemUriUtil and
 * forward to the Ex variants.
 */
namespace Nornenia.WCF
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.ServiceModel;

    using Nornenia.API;
    using Nornenia.Security;

    using workplace;
    using workplace.AccessControlModule;
    using workplace.AccessControlCommon;
    using System.Data;

    using wpcommon;
    using Nornenia.DB; using static Nornenia.DB.DBAccess;

    /// <summary>
    /// This class is a part of the NorneniaWCF that contains methods related to repository security management.
    /// </summary>
    public partial class NorneniaWCF
    {
        /// <summary>
        /// Resets a document's or folder's ACL to the one its security rules select. It first
        /// authorizes Read and ChangePermissions. It then evaluates the rules against the item's
        /// properties to get an ACL id and an assignment type, and applies that ACL. A root folder
        /// whose rules yield the inherited default is handled separately. A full-text update is
        /// queued only when an ACL was actually reset.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void RepositoryResetSecurity(string itemUri)
        {
            NorneniaUser user = CurrentNorneniaUser;
            // Normalizes the incoming URI through ItemUriUtil, handing it the invalid-URI message,
            // before anything touches the database.
            ItemURI nUri = new ItemUriUtil(itemUri).OriginalItemURI(NorneniaMessages.GetMessage((int)MessageCode.InvalidItemUri));

            using (var connection = ConfigurationFileManager.NorneniaDbConnection) {
                using (var transaction = connection.BeginTransaction())
                {
                    using (SecurityManager secManager = new SecurityManager(connection, transaction))
                    {
                        // Receives the item's AclId from authorization. Only the root-folder
                        // branch below reads it, to tell whether the folder has its own ACL or
                        // carries the inherited default.
                        int aclId = 0;
                        if (nUri.HasEid)
                        {
                            //document
                            DocumentLink dLink = (DocumentLink)secManager.AuthorizeDocument(user, nUri, new List<DocumentAcl> { DocumentAcl.Read, DocumentAcl.ChangePermissions }, true, null);
                            aclId = dLink.AclId;
                        }
                        else
                        {
                            //folder
                            aclId = secManager.AuthorizeFolder(user, nUri, new List<FolderAcl> { FolderAcl.Read, FolderAcl.ChangePermissions }, true, null).AclId;    
                        }

                        AclAssignmentType aclAssignmentType = AclAssignmentType.Unknown;
                        bool hasIndependentRule = false;
                        int aclRuleId;

                        // The rule properties come from different sources. For documents they are
                        // the archive description's UserProps for the Eid, taking each value's
                        // Data. For folders they are the search engine item's Properties. Both are
                        // turned into NameValue lists, so GetAclForRule evaluates the same shape
                        // in both cases.
                        if (nUri.HasEid)
                        {
                            List<NameValue> nvn = NorneniaArchiveHelper.ConnectForUser(user, null).RetrieveDesc(nUri.Eid).UserProps.Select(v => new NameValue { Name = v.Key, Data = v.Value.Data }).ToList();
                            aclRuleId = secManager.GetAclForRule(nvn, out aclAssignmentType, out hasIndependentRule);
                        }
                        else
                        {
                            List<NameValue> nv = workplace.searchenginemodule.SearchEngineModule.GetServices().GetItem(user, nUri).Item.Properties.Select(v => new NameValue { Name = v.Key, Data = v.Value }).ToList();
                            aclRuleId = secManager.GetAclForRule(nv, out aclAssignmentType, out hasIndependentRule);
                        }

                        // Tracks whether an ACL was replaced. It gates the full-text update below,
                        // so an item whose ACL stays unchanged is not reindexed.
                        bool resetRequired = false;
                        // The rule result is applied directly when it is not the inherited
                        // default, for any document, or for a folder below the first level. For
                        // example, a folder at level 2 whose rules yield the inherited default
                        // still gets that default applied, while the same result on a level-1
                        // folder falls through to the root-folder branch.
                        if (aclRuleId != AccessControlModule.DefaultAclIdInheritedFromParent
                            || nUri.HasEid || nUri.GetLevelCount() > 1)
                        {
                            resetRequired = true;
                            AccessControlModule.GetServices().ResetACLOnObject(user, nUri, aclRuleId, aclAssignmentType, connection, transaction);
                        }
                        else if (nUri.GetLevelCount() == 1)
                        {
                            // means this is root folder
                            if (aclId == AccessControlModule.DefaultAclIdInheritedFromParent)
                            {
                                // Reached only for a level-1 folder whose rules yield the
                                // inherited default and whose own ACL id is also that default.
                                // Here a new folder ACL is built from the tenant's default global
                                // site rights and assigned in place of the inherited one. A
                                // level-1 folder that already has its own ACL is left untouched,
                                // and nothing is queued for indexing.
                                resetRequired = true;
                                List<AssignedRights> assignedRights = SecurityManager.GetDefaultGlobalSiteAssignedRights(user.TenantId);
                                aclRuleId = AccessControlModule.GetServices().GenerateACL(user, AclObjectType.Folder, assignedRights, null, null, connection, transaction, 0);
                                AccessControlModule.GetServices().ResetACLOnObject(user, nUri, aclRuleId, aclAssignmentType, connection, transaction);
                            }
                        }

                        if (resetRequired)
                        {
                            // The Update request is inserted in the same transaction as the ACL
                            // reset, so both are committed together. Only the IndexElasticSearch
                            // setting is consulted here.
                            if (ConfigurationFileManager.IndexElasticSearch)
                                HierarchyModule.HierarchyModule.GetServices().InsertFTRequest(nUri, false, inPoint.Fulltext.API.IndexAction.Update, null, connection, transaction);
                        }
                        
                        // Commits even when no reset was needed. In that case the transaction
                        // covered only the reads and authorization.
                        transaction.Commit();
                        
                    }
                }
            }
        }

        /// <summary>
        /// Creates a security rule for an element format, anchored at a folder URI, and returns the
        /// rule id produced by the service. The IsRoot check runs before any database work. Unlike
        /// most operations in this file, the URI is parsed directly instead of going through
        /// ItemUriUtil.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public int RepositoryCreateElementFormatSecurityRule(int formatId, string itemUri, string name, string description)
        {
            NorneniaUser user = CurrentNorneniaUser;
            if (!IsRoot())
                throw new UnauthorizedAccessException(NorneniaMessages.GetMessage(1051)); //Only a NORNENIA office administrator has the security right to perform this operation!

            int ruleId = 0;
            ItemURI nUri = new ItemURI(itemUri);
            using (var connection = ConfigurationFileManager.NorneniaDbConnection) {
                using (var transaction = connection.BeginTransaction())
                {
                    using (SecurityManager secManager = new SecurityManager(connection, transaction))
                    {
                        FolderInfo parentFolderInfo = null;
                        // Authorization must grant Read and ChangePermissions on the folder. Its
                        // AclId is passed on to the rule creation in the same transaction.
                        parentFolderInfo = secManager.AuthorizeFolder(user, nUri, new List<FolderAcl> { FolderAcl.Read, FolderAcl.ChangePermissions }, true, null);

                        ruleId = AccessControlModule.GetServices().RepositoryCreateElementFormatSecurityRule(user, formatId, nUri, name, description, connection, transaction, parentFolderInfo.AclId);

                        transaction.Commit();
                    }
                }
            }
            return ruleId;
        }

        /// <summary>
        /// Deletes an element-format rule by format and rule id. Only the IsRoot check runs first:
        /// no URI is involved and no folder authorization takes place. The service result is
        /// written back into the ruleId parameter, and the method returns nothing.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void RepositoryDeleteElementFormatSecurityRule(int formatId, int ruleId)
        {
            NorneniaUser user = CurrentNorneniaUser;
            if (!IsRoot())
                throw new UnauthorizedAccessException(NorneniaMessages.GetMessage(1623)); //Only a NORNENIA office administrator has the security right to perform this operation!

            using (var connection = ConfigurationFileManager.NorneniaDbConnection) {
                using (var transaction = connection.BeginTransaction())
                {
                    ruleId = AccessControlModule.GetServices().RepositoryDeleteElementFormatSecurityRule(formatId, ruleId, connection, transaction);
                    transaction.Commit();
                }
            }
        }

        /// <summary>
        /// Replaces the rights of an element-format rule and stores its name, all in one
        /// transaction. The PrimaryRecord check comes before the root check, so such rules are
        /// refused with that message for every caller, root or not. Hidden document rights are
        /// appended to the list before it is used.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void RepositorySetElementFormatSecurityRule(SecurityRule rule, List<AssignedRights> rights)
        {
            NorneniaUser user = CurrentNorneniaUser;
            if (rule.RuleType == SecurityRuleType.PrimaryRecord)
                throw new ApplicationException(NorneniaMessages.GetMessage(1818)); //Security rule based on primary record can not change the security!
            if (!IsRoot())
                throw new UnauthorizedAccessException(NorneniaMessages.GetMessage(1051)); //Only a NORNENIA office administrator has the security right to perform this operation!

            SecurityManager.AppendHiddenDocumentRights(ref rights);

            using (var connection = ConfigurationFileManager.NorneniaDbConnection) {
                using (var transaction = connection.BeginTransaction())
                {
                    // An AclId of 0 is handled as a rule with no ACL yet. A new ACL is generated,
                    // using the Document type for Record rules and Folder otherwise, and attached
                    // to the rule. Any other id has its rights changed in place.
                    if (rule.AclId == 0)
                    {
                        AclObjectType oType = AclObjectType.Folder;
                        if (rule.RuleType == SecurityRuleType.Record)
                            oType = AclObjectType.Document; //Only available for archival

                        int newAclId = AccessControlModule.GetServices().GenerateACL(user, oType, rights, null, null, connection, transaction, 0);
                        AccessControlModule.GetServices().AssignACLToFormatRule(rule.RuleId, newAclId, connection, transaction);
                    }
                    else
                    {
                        AccessControlModule.GetServices().ChangeACLRights(user, rule.AclId.Value, rights, connection, transaction);
                    }

                    // The name update runs after the rights change on both paths and is committed
                    // with it.
                    AccessControlModule.GetServices().RepositorySetElementFormatSecurityRuleName(rule, connection, transaction);
                    transaction.Commit();
                }
            }
        }

        /// <summary>
        /// Stores the parameter definitions of a security rule after the IsRoot check. The explicit
        /// try/finally disposes the transaction the same way the using blocks elsewhere do. Commit
        /// runs only if the service call returns without throwing.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void RepositoryDefineElementFormatSecurityRuleParameters(int ruleId, List<SecurityRuleParam> securityRuleParams)
        {
            NorneniaUser user = CurrentNorneniaUser;
            if (!IsRoot())
                throw new UnauthorizedAccessException(NorneniaMessages.GetMessage(1051)); //Only a NORNENIA office administrator has the security right to perform this operation!

            using (var connection = ConfigurationFileManager.NorneniaDbConnection) {
                IDbTransaction transaction = connection.BeginTransaction();
                try
                {
                    AccessControlModule.GetServices().RepositoryDefineElementFormatSecurityRuleParameters(user, ruleId, securityRuleParams, connection, transaction);
                    transaction.Commit();
                }
                finally
                {
                    if (transaction != null)
                        transaction.Dispose();
                }
            }
        }


        /// <summary>
        /// Returns the service's rules for a format, replacing the initial empty list. This method
        /// has no root check and no authorization step.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public List<SecurityRule> RepositoryGetElementFormatSecurityRules(int formatId)
        {
            NorneniaUser user = CurrentNorneniaUser;

            List<SecurityRule> rules = new List<SecurityRule>();
            using (var connection = ConfigurationFileManager.NorneniaDbConnection) {
                rules = AccessControlModule.GetServices().RepositoryGetElementFormatSecurityRules(formatId);
            }
            return rules;
        }
        
        /// <summary>
        /// Returns a single rule from inside the using block, so the connection is disposed after
        /// the value has been taken.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public SecurityRule RepositoryGetElementFormatSecurityRule(int formatId, int ruleId)
        {
            NorneniaUser user = CurrentNorneniaUser;

            using (var connection = ConfigurationFileManager.NorneniaDbConnection) {
                SecurityRule rule = AccessControlModule.GetServices().RepositoryGetElementFormatSecurityRule(formatId, ruleId);
                return rule;
            }
        }

        /// <summary>
        /// Builds the ACL description of a document or folder after Read-only authorization. The
        /// optional connection and transaction go to CreateOrShareConnection, so callers can run
        /// this read inside their own context. When they are omitted, the method works in its own
        /// context.
        /// </summary>
        public AclInfo RepositoryGetSecurityEx(string itemUri, NorneniaDBConnection connection = null, IDbTransaction transaction = null)
        {
            NorneniaUser user = CurrentNorneniaUser;

            ItemURI nUri = new ItemURI(itemUri);
            using (DBContext context = ConfigurationFileManager.CreateOrShareConnection(connection, transaction))
            {
                using (SecurityManager secManager = new SecurityManager(context.Connection, context.Transaction))
                {
                    ObjectInfo oInfo = GetObjectInfo(secManager, user, nUri);
                    // A null authorization result becomes ACL id 0. That id is still passed on to
                    // GetAclInfo.
                    int aclId = oInfo?.AclId ?? 0;
                    List<AssignedRights> assignedRights = AccessControlModule.GetServices().GetAclInfo(aclId, nUri.HasEid, context.Connection, context.Transaction);
                    // ItemUri echoes the string this method received. When called through
                    // RepositoryGetSecurity, that is the normalized URI, not the caller's original
                    // text.
                    AclInfo info = new AclInfo
                    {
                        Rights = assignedRights,
                        ItemUri = itemUri,
                        AclId = aclId,
                        CurrentAclId = oInfo?.CurrentAclId ?? 0, //The reason for this change is to cover a special case where secmanager.AuthorizeFolder() result do not have CurrentAclId, the old code otherwise throw null exception
                        AclAssignmentType = oInfo?.AclAssignmentType ?? AclAssignmentType.Unknown //The reason for this change is to cover a special case where secmanager.AuthorizeFolder() result do not geather objectinfo from db thus not set the AclAssignmentType from db, old code otherwise throw null exception
                    };

                    return info;
                }
            }
        }

        /// <summary>
        /// Chooses document or folder Read authorization by whether the URI has an Eid. Both
        /// results are cast to ObjectInfo, so callers can read AclId, CurrentAclId and
        /// AclAssignmentType the same way for either kind.
        /// </summary>
        private static ObjectInfo GetObjectInfo(SecurityManager secManager, NorneniaUser user, ItemURI nUri)
        {
            return nUri.HasEid ? (ObjectInfo)secManager.AuthorizeDocument(user, nUri, DocumentAcl.Read, null)
                : (ObjectInfo)secManager.AuthorizeFolder(user, nUri, FolderAcl.Read, null);
        }

        /// <summary>
        /// Normalizes the URI and forwards it to RepositoryGetSecurityEx without a connection, so
        /// the read runs in its own context.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public AclInfo RepositoryGetSecurity(string itemUri)
        {
            return RepositoryGetSecurityEx(itemUri: new ItemUriUtil(itemUri).OriginalItemURI(NorneniaMessages.GetMessage((int)MessageCode.InvalidItemUri)));
        }

        /// <summary>
        /// Normalizes the URI and forwards it with null connection and transaction, with
        /// authorization left enabled because skipSecurity keeps its false default.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void RepositorySetSecurity(string itemUri, List<AssignedRights> rights, bool overwriteChildAcls)
        {
            RepositorySetSecurityEx(itemUri: new ItemUriUtil(itemUri).OriginalItemURI(NorneniaMessages.GetMessage((int)MessageCode.InvalidItemUri)), rights: rights, overwriteChildAcls: overwriteChildAcls, connection: null, transaction: null);
        }

        /// <summary>
        /// Normalizes the URI and forwards it to RepositoryReevaluateSecurityEx.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void RepositoryReevaluateSecurity(string itemUri)
        {
            RepositoryReevaluateSecurityEx(itemUri: new ItemUriUtil(itemUri).OriginalItemURI(NorneniaMessages.GetMessage((int)MessageCode.InvalidItemUri)));
        }


        /// <summary>
        /// Sets the rights on a document or folder, optionally overwriting child ACLs, and times
        /// the whole operation. The rights list gets hidden document rights appended first. The
        /// full-text trigger is disabled while the ACL changes run and enabled again before the
        /// commit.
        /// </summary>
        public void RepositorySetSecurityEx(string itemUri, List<AssignedRights> rights, bool overwriteChildAcls, NorneniaDBConnection connection, IDbTransaction transaction, bool skipSecurity = false)
        {
            using (new NorneniaStopWatch(_sw, "RepositorySetSecurity", itemUri))
            {
                NorneniaUser user = CurrentNorneniaUser;

                ItemURI nUri = new ItemURI(itemUri);

                bool syncFinding = SecurityManager.EnsureRightsListForUri(nUri, rights);
                
                SecurityManager.AppendHiddenDocumentRights(ref rights);

                using (DBContext context = ConfigurationFileManager.CreateOrShareConnection(connection, transaction, true)) {
                    bool generateNewAcl = false;

                    int aclId = 0;

                    using (SecurityManager secManager = new SecurityManager(context.Connection, context.Transaction))
                    {
                        // With skipSecurity set, no authorization runs and the ACL id is read
                        // straight from the URI. Otherwise Read and ChangePermissions are
                        // required. This method uses CurrentAclId, whereas RepositoryResetSecurity
                        // reads AclId.
                        if (!skipSecurity) {
                            //Authorize for security!
                            if (nUri.HasEid)
                            {
                                //document
                                aclId = ((DocumentLink)secManager.AuthorizeDocument(user, nUri, new List<DocumentAcl> { DocumentAcl.Read, DocumentAcl.ChangePermissions }, true, null))?.CurrentAclId ?? 0;
                            }
                            else
                            {
                                //folder
                                aclId = secManager.AuthorizeFolder(user, nUri, new List<FolderAcl> { FolderAcl.Read, FolderAcl.ChangePermissions }, true, null)?.CurrentAclId ?? 0;
                            }
                        }
                        else {
                            // skip for security
                            aclId = secManager.GetAclId(nUri);
                        }
                    }

                    // Zero or a negative id, including a null authorization result mapped to 0,
                    // means a new ACL is created. For example, CurrentAclId 0 leads to a new ACL,
                    // while CurrentAclId 42 has the rights of ACL 42 changed in place.
                    if (aclId <= 0) {
                        generateNewAcl = true;
                    }

                    // Turns the full-text trigger off for this user inside the same transaction,
                    // before any ACL change is made.
                    using(var ftCmd = HierarchyModule.DataAccess.CmdGetSetFtTriggerState(context.Transaction, context.Connection)) {
                        ftCmd.SetParamValue(ParamNames.UserId, user.Id.Value);
                        ftCmd.SetParamValue(ParamNames.DisableFtTrigger, true);
                        ftCmd.ExecuteNonQuery();

                        bool changeFtStateRequired = false;

                        // Nornenia's command timeout is 30 seconds, however security change with subshared hierarchies can run longer than timeout and abort the process
                        // thus setting timeout to 30 minutes
                        context.Connection.EnsureCommandTimeout(1800);

                        if (generateNewAcl)
                        {
                            // Only the new-ACL path queues full-text requests. Changing the rights
                            // of an existing ACL queues none here.
                            changeFtStateRequired = true;
                            AclObjectType oType = AclObjectType.Folder;
                            if (nUri.HasEid)
                                oType = AclObjectType.Document;

                            int newAclId = AccessControlModule.GetServices().GenerateACL(user, oType, rights, null, null, context.Connection, context.Transaction, 0);
                            // The new ACL is assigned with the fifth argument true. The
                            // existing-ACL path below passes false, and it reassigns only when
                            // overwriteChildAcls is set.
                            AccessControlModule.GetServices().AssignACLToObject(user, nUri, newAclId, overwriteChildAcls, true, context.Connection, context.Transaction);
                        }
                        else
                        {
                            AccessControlModule.GetServices().ChangeACLRights(user, aclId, rights, context.Connection, context.Transaction);
                            if (overwriteChildAcls)
                            {
                                AccessControlModule.GetServices().AssignACLToObject(user, nUri, aclId, overwriteChildAcls, false, context.Connection, context.Transaction);
                            }
                        }

                        // when security changes the fulltext index of the item is also recreated
                        if (changeFtStateRequired)
                        {
                            // With IndexIntraFind, folders first get an AddOrUpdateFolderFt
                            // request. Then a document request is built from the URI's TextEid,
                            // whether the URI is a document or a folder.
                            if (ConfigurationFileManager.IndexIntraFind)
                            {
                                if (!nUri.HasEid)
                                {
                                    bool folderSuccess = HierarchyModule.HierarchyModule.GetServices().CreateItemFulltextRequest(nUri.ToString(),
                                        Nornenia.API.Fulltext.FtRequestActionType.AddOrUpdateFolderFt, false, context.Connection, context.Transaction);
                                }

                                var eids = new System.Collections.Specialized.StringCollection();
                                eids.Add(nUri.TextEid);
                                bool documentSuccess = HierarchyModule.HierarchyModule.GetServices().CreateDocumentFulltextRequest(eids,
                                    nUri.ShortItemUrl, Nornenia.API.Fulltext.FtRequestActionType.AddDocumentFt, false, context.Connection, context.Transaction);
                            }

                            // The Elasticsearch update is queued independently, so both index
                            // kinds are requested when both settings are on.
                            if (ConfigurationFileManager.IndexElasticSearch)
                                HierarchyModule.HierarchyModule.GetServices().InsertFTRequest(nUri, false, inPoint.Fulltext.API.IndexAction.Update, null, context.Connection, context.Transaction);
                        }

                        // Re-enables the trigger after all changes and index requests, so the
                        // committed state leaves it on.
                        ftCmd.SetParamValue(ParamNames.UserId, user.Id.Value);
                        ftCmd.SetParamValue(ParamNames.DisableFtTrigger, false);
                        ftCmd.ExecuteNonQuery();
                    }

                    context.Commit();
                }
            }
        }

        /// <summary>
        /// Re-evaluates the rule-based security below a folder. The connection is opened for the
        /// archive of the repository that the URI's hierarchy and level belong to, and no explicit
        /// transaction is used. Folder authorization with Read and ChangePermissions runs even when
        /// the URI carries an Eid.
        /// </summary>
        public void RepositoryReevaluateSecurityEx(string itemUri)
        {
            using (new NorneniaStopWatch(_sw, "RepositoryReevaluateSecurity", itemUri))
            {
                NorneniaUser user = CurrentNorneniaUser;

                ItemURI nUri = new ItemURI(itemUri);

                using (NorneniaDBConnection connection = ConfigurationFileManager.CreateDbConnection(HierarchyModule.HierarchyModule.GetServices().GetHierarchyLevel(nUri.HierarchyID, nUri.LevelID).DocumentLevel.Repository.archiveID))
                {
                    using (SecurityManager secManager = new SecurityManager(connection))
                    {
                        secManager.AuthorizeFolder(user, nUri, new List<FolderAcl> { FolderAcl.Read, FolderAcl.ChangePermissions }, true, null);
                        
                        AccessControlModule.GetServices().RepositoryReevaluateSecurity(nUri, connection);
                    }
                }
            }
        }

        /// <summary>
        /// Saves the order of the security rules on a folder and returns the service's result.
        /// Authorization runs before the argument check, so an unauthorized caller is refused even
        /// with an empty array. A null or empty array returns false without committing.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool RepositorySetRulesOrder(string itemUri, int[] ruleIdsInOrder)
        {
            NorneniaUser user = CurrentNorneniaUser;
            ItemURI nUri = new ItemUriUtil(itemUri).OriginalItemURI(NorneniaMessages.GetMessage((int)MessageCode.InvalidItemUri));

            bool result = false;
            using (var connection = ConfigurationFileManager.NorneniaDbConnection) {
                using (var transaction = connection.BeginTransaction())
                {
                    using (SecurityManager secManager = new SecurityManager(connection, transaction))
                    {
                        secManager.AuthorizeFolder(user, nUri, new List<FolderAcl> { FolderAcl.Read, FolderAcl.ChangePermissions }, true, null);
                        if (ruleIdsInOrder == null || ruleIdsInOrder.Length == 0)
                            return false;

                        result =  AccessControlModule.GetServices().RepositorySetRulesOrder(nUri, ruleIdsInOrder, connection, transaction);
                        transaction.Commit();
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Stores security computed from preprocessed properties. It uses no connection or
        /// transaction of its own. The Modify right matching the item kind is used to find the
        /// item's repository and level. Only the repository is used afterwards.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void RepositorySetPreprocessedSecurity(string itemUri, List<NameValue> preprocessedProperties, List<AssignedRights> rights, int aclId = 0)
        {
            NorneniaUser user = CurrentNorneniaUser;

            ItemURI nUri = new ItemURI(itemUri);
            SecurityManager.AppendHiddenDocumentRights(ref rights);

            HierarchyModule.HierarchyLevel DocOrFolderLevel = null;
            HierarchyCommon.Repository DocOrFolderRepository = null;
            List<NameValueEx> PreviousRecord = null;
            ObjectACL right;
            if (nUri.HasEid)
                right = DocumentAcl.Modify;
            else
                right = FolderAcl.Modify;

            AccessControlModule.instance().GetSecurityRepAndLevelForUri(nUri, right, out DocOrFolderLevel, out DocOrFolderRepository, out PreviousRecord);

            // user must be allowed to make changes
            bool SecurityChangeallowed = AccessControlModule.GetServices().IsPreprocessedSecurityChangeAllowed(user, DocOrFolderRepository, preprocessedProperties);
            // Refuses with an UnauthorizedAccessException without a message when the service does
            // not allow this user to change security for the given properties.
            if (!SecurityChangeallowed)
                throw new UnauthorizedAccessException();

            workplace.server.repository.RepositoryModule.GetServices().SetPreprocessedSecurity(DocOrFolderRepository, preprocessedProperties, rights, aclId);
            // The cached security for the URI string is cleared only after the new security has
            // been stored.
            SecurityManager.CacheClearSecurity(itemUri);

        }

        /// <summary>
        /// Creates a security rule on a single folder and returns its id. Document URIs and shares
        /// are rejected before any connection is opened.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public int RepositoryCreateItemSecurityRule(string itemUri, string name, string description)
        {
            NorneniaUser user = CurrentNorneniaUser;
            ItemURI nUri = new ItemUriUtil(itemUri).OriginalItemURI(NorneniaMessages.GetMessage((int)MessageCode.InvalidItemUri));

            int ruleId = 0;
            if (nUri.HasEid)
                throw new ArgumentException(NorneniaMessages.GetMessage(1852)); //Item Security Rule can be assigned only to folders!
            if (nUri.IsShare)
                throw new ArgumentException(NorneniaMessages.GetMessage(1853));  //Item Security Rule can not be assigned to shares!
            using (var connection = ConfigurationFileManager.NorneniaDbConnection) {
                using (var transaction = connection.BeginTransaction())
                {
                    using (SecurityManager secManager = new SecurityManager(connection, transaction))
                    {
                        FolderInfo parentFolderInfo = null;
                        // A root administrator may proceed even without folder permissions; in
                        // that case the folder's ACL id is read directly from the URI.
                        try
                        {
                            parentFolderInfo = secManager.AuthorizeFolder(user, nUri, new List<FolderAcl> { FolderAcl.Read, FolderAcl.ChangePermissions }, true, null);
                        }
                        catch (UnauthorizedAccessException ex)
                        {
                            // A bare throw rethrows the original authorization failure for
                            // non-root callers. Root callers fall through with parentFolderInfo
                            // still null.
                            if (!IsRoot())
                                throw;
                        }

                        // Uses the authorized folder's AclId, or GetAclId on the URI when a root
                        // caller skipped authorization. The rule is always created as
                        // PrimaryRecord, a type that RepositorySetElementFormatSecurityRule
                        // refuses to change.
                        ruleId = AccessControlModule.GetServices().RepositoryCreateItemSecurityRule(user, nUri, name, description, parentFolderInfo?.AclId ?? secManager.GetAclId(nUri), connection, transaction, SecurityRuleType.PrimaryRecord);
                        transaction.Commit();
                    }
                }
            }
            return ruleId;
        }

        /// <summary>
        /// Removes a security rule from a single folder, with the same document and share checks as
        /// creation. The authorization result only acts as a gate. As in creation, a root caller
        /// may proceed after an authorization failure.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void RepositoryDeleteItemSecurityRule(string itemUri, int ruleId)
        {
            NorneniaUser user = CurrentNorneniaUser;
            ItemURI nUri = new ItemUriUtil(itemUri).OriginalItemURI(NorneniaMessages.GetMessage((int)MessageCode.InvalidItemUri));
            if (nUri.HasEid)
                throw new ArgumentException(NorneniaMessages.GetMessage(1854)); //Item Security Rule can be removed only from folders!
            if (nUri.IsShare)
                throw new ArgumentException(NorneniaMessages.GetMessage(1853));  //Item Security Rule can not be removed from shares!

            using (var connection = ConfigurationFileManager.NorneniaDbConnection) {
                using (var transaction = connection.BeginTransaction())
                {
                    using (SecurityManager secManager = new SecurityManager(connection, transaction))
                    {
                        try
                        {
                            FolderInfo parentFolderInfo = secManager.AuthorizeFolder(user, nUri, new List<FolderAcl> { FolderAcl.Read, FolderAcl.ChangePermissions }, true, null);
                        }
                        catch (UnauthorizedAccessException ex)
                        {
                            if (!IsRoot())
                                throw;
                        }

                        // The service result is written back into the ruleId parameter, and the
                        // method returns nothing.
                        ruleId = AccessControlModule.GetServices().RepositoryDeleteItemSecurityRule(nUri, ruleId, connection, transaction);
                        transaction.Commit();
                    }
                }
            }
        }

    }
}
