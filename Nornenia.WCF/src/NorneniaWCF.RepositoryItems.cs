/*
 * Exposes the repository operations of the WCF service: security rules on folder items, browsing
 * hierarchy folders, permission checks, and creating, modifying, deleting and restoring master
 * items. Most operations turn the incoming string into an ItemURI, resolve the calling
 * NorneniaUser, and check folder rights through SecurityManager before handing work to
 * AccessControlModule, HierarchyModule or the search engine. Write operations run on one
 * connection and transaction and call Commit as their last database step, so an exception thrown
 * earlier leaves the using blocks without committing. GetHierarchyFolder shares the nextFolderID
 * counter across calls to number the folder DTOs it returns.
 */
using HierarchyCommon;
using HierarchyModule;
using log4net;
using Nornenia.API;
using Nornenia.API.Result;
using Nornenia.DB; using static Nornenia.DB.DBAccess;
using Nornenia.Forms.Search;
using Nornenia.Security;
using Nornenia.WCF.DTO.Hierarchy;
using workplace.searchenginemodule;
using SearchBoxCommon;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Activation;
using workplace.AccessControlCommon;
using workplace.AccessControlModule;
using wpcommon;

namespace Nornenia.WCF
{
    public partial class NorneniaWCF : INorneniaWCF, INorneniaWCFinternal
    {
        /// <summary>
        /// Saves the rights of one security rule on a folder item. If the rule has no ACL yet, a
        /// new ACL is generated and linked to the rule; otherwise the existing ACL's rights are
        /// replaced. In both cases the rule name is then stored, all in one transaction.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void RepositorySetSecurityRule(string itemUri, SecurityRule rule, List<AssignedRights> rights)
        {
            NorneniaUser user = CurrentNorneniaUser;
            ItemURI uri = new ItemUriUtil(itemUri).OriginalItemURI("WCF:RepositorySetSecurityRule");
            if (uri.HasEid)
                throw new ArgumentException("eid not expected.");

            if (uri.IsShare)
                throw new ArgumentException("uri to share (/share) not expected. ");

            if (rule.RuleType == SecurityRuleType.Undefined)
                throw new ApplicationException("Rule type undefined");

            // The list is passed by ref, so every later call uses whatever list `rights` refers to
            // after this call. This runs before any connection is opened.
            SecurityManager.AppendHiddenDocumentRights(ref rights);

            using (NorneniaDBConnection norneniaDb = ConfigurationFileManager.NorneniaDbConnection)
            {
                using (IDbTransaction tran = norneniaDb.BeginTransaction())
                {
                    using (SecurityManager securityManager = new SecurityManager(norneniaDb, tran))
                    {
                        // folderInfo is never read afterwards; the call matters only for whether
                        // it throws. A caller without both Read and ChangePermissions gets through
                        // only when IsRoot() returns true. Any other exception type is not caught
                        // here.
                        try
                        {
                            // Verify user has read and changie permissions to folder
                            FolderInfo folderInfo = securityManager.AuthorizeFolder(user, uri, new List<FolderAcl> { FolderAcl.Read, FolderAcl.ChangePermissions }, true);
                        }
                        catch (UnauthorizedAccessException)
                        {
                            // Ignore if user is tenant owner.
                            if (!IsRoot())
                                throw;
                        }

                        // AclId is nullable. A null value compares unequal to 0 in C#, so it takes
                        // the else branch, where .Value throws InvalidOperationException.
                        if (rule.AclId == 0)
                        {
                            // Undefined rule types were rejected above. StorageFolder rules get a
                            // StorageFolder ACL, and every other rule type gets a Folder ACL.
                            AclObjectType aclType = AclObjectType.Folder;
                            if (rule.RuleType == SecurityRuleType.StorageFolder)
                                aclType = AclObjectType.StorageFolder;

                            // GenerateACL and AssignACLToRule share the same connection and
                            // transaction, so the new ACL and its link to the rule are committed
                            // together or not at all.
                            int savedAclId = workplace.AccessControlModule.AccessControlModule.GetServices().GenerateACL(user, aclType, rights, null, null, norneniaDb, tran);

                            workplace.AccessControlModule.AccessControlModule.GetServices().AssignACLToRule(uri, rule.RuleId, savedAclId, norneniaDb, tran);
                        }
                        else
                        {
                            workplace.AccessControlModule.AccessControlModule.GetServices().ChangeACLRights(user, rule.AclId.Value, rights, norneniaDb, tran);
                        }

                        // Runs for both branches, so the rule name is written whether the ACL was
                        // new or changed.
                        workplace.AccessControlModule.AccessControlModule.GetServices().RepositorySetItemSecurityRuleName(uri, rule, norneniaDb, tran);

                        tran.Commit();
                    }
                }
            }
        }

        /// <summary>
        /// Stores the parameters of one rule on a folder item. It validates the URI and checks
        /// rights like RepositorySetSecurityRule, but has no rule-type check. The parameters are
        /// written and committed in one transaction.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void RepositoryDefineSecurityRuleParameters(string itemUri, int ruleId, List<SecurityRuleParam> securityRuleParams)
        {
            NorneniaUser user = CurrentNorneniaUser;
            ItemURI uri = new ItemUriUtil(itemUri).OriginalItemURI("WCF:RepositoryDefineSecurityRuleParameters");
            if (uri.HasEid)
                throw new ArgumentException("eid not expected.");

            if (uri.IsShare)
                throw new ArgumentException("uri to share (/share) not expected. ");

            using (NorneniaDBConnection norneniaDb = ConfigurationFileManager.NorneniaDbConnection)
            {
                using (IDbTransaction tran = norneniaDb.BeginTransaction())
                {
                    using (SecurityManager securityManager = new SecurityManager(norneniaDb, tran))
                    {
                        try
                        {
                            // Verify user has read and change permissions to folder
                            FolderInfo folderInfo = securityManager.AuthorizeFolder(user, uri, new List<FolderAcl> { FolderAcl.Read, FolderAcl.ChangePermissions }, true);
                        }
                        catch (UnauthorizedAccessException)
                        {
                            // Ignore if user is tenant owner.
                            if (!IsRoot())
                                throw;
                        }

                        workplace.AccessControlModule.AccessControlModule.GetServices().RepositoryDefineSecurityRuleParameters(user, uri, ruleId, securityRuleParams, norneniaDb, tran);

                        tran.Commit();
                    }
                }
            }
        }

        /// <summary>
        /// A read-only query. SecurityManager gets a null transaction and nothing is committed. It
        /// still requires Read and ChangePermissions, or IsRoot(), before the rules are returned.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public List<SecurityRule> RepositoryGetItemSecurityRules(string itemUri)
        {
            NorneniaUser user = CurrentNorneniaUser;
            ItemURI uri = new ItemUriUtil(itemUri).OriginalItemURI("WCF:RepositoryGetItemSecurityRule");
            if (uri.HasEid)
                throw new ArgumentException("eid not expected.");

            if (uri.IsShare)
                throw new ArgumentException("uri to share (/share) not expected. ");

            List<SecurityRule> ret = null;
            using (NorneniaDBConnection norneniaDb = ConfigurationFileManager.NorneniaDbConnection)
            {
                using (SecurityManager securityManager = new SecurityManager(norneniaDb, null))
                {
                    try
                    {
                        // Verify user has read and changie permissions to folder
                        FolderInfo folderInfo = securityManager.AuthorizeFolder(user, uri, new List<FolderAcl> { FolderAcl.Read, FolderAcl.ChangePermissions }, true);
                    }
                    catch (UnauthorizedAccessException)
                    {
                        // Ignore if user is tenant owner.
                        if (!IsRoot())
                            throw;
                    }

                    // Only the URI is passed to the lookup, so the result does not depend on the
                    // user beyond the authorization above.
                    ret = workplace.AccessControlModule.AccessControlModule.GetServices().RepositoryGetItemSecurityRules(uri);
                }
            }

            return ret;
        }

        /// <summary>
        /// Unlike the other rule methods, this one builds the ItemURI straight from the input
        /// string instead of going through ItemUriUtil. The return inside the using blocks still
        /// disposes the SecurityManager and the connection.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public SecurityRule RepositoryGetItemSecurityRule(string itemUri, int ruleId)
        {
            NorneniaUser user = CurrentNorneniaUser;
            ItemURI uri = new ItemURI(itemUri);
            if (uri.HasEid)
                throw new ArgumentException("eid not expected.");

            if (uri.IsShare)
                throw new ArgumentException("uri to share (/share) not expected. ");

            using (NorneniaDBConnection norneniaDb = ConfigurationFileManager.NorneniaDbConnection)
            {
                using (SecurityManager securityManager = new SecurityManager(norneniaDb, null))
                {
                    try
                    {
                        // Verify user has read and changie permissions to folder
                        FolderInfo folderInfo = securityManager.AuthorizeFolder(user, uri, new List<FolderAcl> { FolderAcl.Read, FolderAcl.ChangePermissions }, true);
                    }
                    catch (UnauthorizedAccessException)
                    {
                        // Ignore if user is tenant owner.
                        if (!IsRoot())
                            throw;
                    }

                    return workplace.AccessControlModule.AccessControlModule.GetServices().RepositoryGetItemSecurityRule(uri, ruleId);
                }
            }
        }

        /// <summary>
        /// Has two modes. A null or empty URI yields a synthetic root that lists the tenant's
        /// hierarchies. Any other URI yields that folder's items, taken from the search engine and
        /// shaped by the hierarchy level's result format and grouping fields.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public HierarchyFolderDTO GetHierarchyFolder(string norneniaUri)
        {
            NorneniaUser user = CurrentNorneniaUser;


            // The root has ID 0, empty name and URI, and null column sets. Its items come in query
            // order: active document-flow hierarchies, then outgoing mails, then common
            // repository. For example, two active-object hierarchies and one common repository
            // hierarchy give three items, with the repository last.
            if (string.IsNullOrEmpty(norneniaUri))
            {
                //Result root folder
                HierarchyFolderDTO hierarchyRoot = new HierarchyFolderDTO();
                hierarchyRoot.GridColumns = null;
                hierarchyRoot.GroupColumns = null;
                hierarchyRoot.ID = 0;
                hierarchyRoot.Name = "";
                hierarchyRoot.NorneniaUriText = "";
                hierarchyRoot.Items = new List<HierarchyItemDTO>();

                foreach (var h in HierarchyModule.HierarchyModule.GetServices().GetTenantHierarchies(user.TenantId, HierarchyType.DOCUMENTFLOW_ACTIVE_OBJECTS))
                {
                    HierarchyItemDTO item = new HierarchyItemDTO()
                    {
                        ID = h.hierarchyID,
                        Name = h.hierarchyName,
                        NorneniaUriText = new ItemURI(h.hierarchyID).ShortRootUrl
                    };

                    hierarchyRoot.Items.Add(item);
                }

                foreach (var h in HierarchyModule.HierarchyModule.GetServices().GetTenantHierarchies(user.TenantId, HierarchyType.OUTGOING_MAILS))
                {
                    HierarchyItemDTO item = new HierarchyItemDTO()
                    {
                        ID = h.hierarchyID,
                        Name = h.hierarchyName,
                        NorneniaUriText = new ItemURI(h.hierarchyID).ShortRootUrl
                    };

                    hierarchyRoot.Items.Add(item);
                }

                foreach (var h in HierarchyModule.HierarchyModule.GetServices().GetTenantHierarchies(user.TenantId, HierarchyType.COMMON_REPOSITORY))
                {
                    HierarchyItemDTO item = new HierarchyItemDTO()
                    {
                        ID = h.hierarchyID,
                        Name = h.hierarchyName,
                        NorneniaUriText = new ItemURI(h.hierarchyID).ShortRootUrl
                    };

                    hierarchyRoot.Items.Add(item);
                }

                return hierarchyRoot;
            }

            // A null search result returns null before any hierarchy level is looked up.
            FolderResult result = workplace.searchenginemodule.SearchEngineModule.GetServices().GetFolderItems(
                user, norneniaUri, null, Nornenia.API.SearchOptions.CreateSimpleSearchOptions(SearchOptions.SearchType.SIMPLE));
            if (result == null)
                return null;

            ResultFormat3 resultFormat3 = null;

            ItemURI itemURI = new ItemURI(norneniaUri);

            HierarchyLevel hierarchyLevel = HierarchyModule.HierarchyModule.GetServices().GetHierarchyLevel(
                itemURI.HierarchyID, itemURI.LevelID);

            // Without a folder level there is no result format, and hierarchyLevel is cleared so
            // that GroupColumns below becomes an empty array.
            if (hierarchyLevel.HasFolderLevel)
                resultFormat3 = hierarchyLevel.FolderLevel.ResultFormat;
            else
                hierarchyLevel = null;

            // The post-increment gives this DTO the counter's current value and then advances the
            // shared field. Two consecutive calls starting at 5 get IDs 5 and 6. The root branch
            // above always uses 0 and leaves the counter alone.
            HierarchyFolderDTO dto = new HierarchyFolderDTO(
                    result,
                    resultFormat3,
                    nextFolderID++)
            {
                NorneniaUriText = norneniaUri,
                GroupColumns = hierarchyLevel != null ?
                    hierarchyLevel.FieldIDs4Groupping.Cast<int>().ToArray() : new int[] { }
            };

            return dto;
        }

        /// <summary>
        /// Checks one right for either the named user or, when the name is null or empty, the
        /// calling user. The answer comes from SecurityManager.TryAuthorizeFolder, with the item
        /// properties passed through to it.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool IsItemOperationAllowed(string user, FolderRights right, string itemUri, List<NameValue> properties)
        {
            NorneniaUser norneniaUser = CurrentNorneniaUser;
            if (!string.IsNullOrEmpty(user))
            {
                norneniaUser = GetNorneniaUserFor(user);
            }
            ItemURI uri = CreateItemUri(new ItemUriUtil(itemUri).OriginalItemURI("WCF:IsItemOperationAllowed"),
                isEidNotAllowed: true, isShareRequired: true, optExceptionDetails: "WCF:IsItemOperationAllowed");

            return SecurityManager.TryAuthorizeFolder(norneniaUser, FolderAcl.GetFolderAcl(right), uri, properties);
        }


        /// <summary>
        /// Sets a field in place, but only if the repository declares that field name. An existing
        /// entry with the same name (exact == match) gets the new value, otherwise one is appended.
        /// Example: with Status=1 in the list, passing Status,2 leaves Status=2; a name the
        /// repository lacks leaves the list unchanged.
        /// </summary>
        private void RepositoryCreateItem_Add_Fields(
            Repository _repository,
            List<NameValue> inMasterItemFields,
            string _fieldName,
            object _fieldValue)
        {
           if (_repository.repositoryFieldList.Contains(_fieldName))
            {
                NameValue fd = inMasterItemFields.Find(p => p.Name == _fieldName);
                if (fd == null)
                {
                    inMasterItemFields.Add(new NameValue(_fieldName, _fieldValue));
                }
                else
                {
                    fd.Value = _fieldValue;

                }
            }

        }

        /// <summary>
        /// Like RepositoryCreateItem_Add_Fields, but an existing entry keeps its value. Example:
        /// with Status=1 present, passing Status,2 leaves Status=1; if Status is absent and
        /// declared, Status=2 is appended.
        /// </summary>
        private void RepositoryCreateItem_AddIfNotExist_Fields(
        Repository _repository,
        List<NameValue> inMasterItemFields,
        string _fieldName,
        object _fieldValue)
        {
            if (_repository.repositoryFieldList.Contains(_fieldName))
            {
               
                if(inMasterItemFields.Find(p => p.Name == _fieldName)==null)
                    inMasterItemFields.Add(new NameValue(_fieldName, _fieldValue));
           }

        }

        /// <summary>
        /// Passes null connection and transaction, so RepositoryCreateItemEx creates its own
        /// context. Creation uses the OriginalItemURI form, while RelocateChilds gets the ItemURI
        /// form plus the new item. RelocateChilds' return value, not the created URI, goes back to
        /// the caller.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string RepositoryCreateItem(string itemUri, List<NameValue> masterItemFields)
        {
            ItemUriUtil uri = new ItemUriUtil(itemUri);
            string createdItemUri = RepositoryCreateItemEx(uri.OriginalItemURI("WCF:RepositoryCreateItem"),
                masterItemFields, null, null);
            return LinkUtil.RelocateChilds(uri.ItemURI("WCF:RepositoryCreateItem"), new ItemURI(createdItemUri));
        }

        /// <summary>
        /// Creates a master item under the given folder, either on the caller's connection and
        /// transaction or on a new one when both are null. The order is: check rights, find the
        /// child level, normalize the fields, optionally force the ACL fields, create the item,
        /// commit.
        /// </summary>
        public string RepositoryCreateItemEx(string itemUri, List<NameValue> masterItemFields, NorneniaDBConnection connection,
            IDbTransaction transaction, int defaultAclId = 0, bool skipSecurity = false)
        {
            using (DBContext dbContext = ConfigurationFileManager.CreateOrShareConnection(connection, transaction, true))
            {
                NorneniaUser user = CurrentNorneniaUser;
                ItemURI uri = new ItemURI(itemUri);

                // Verify user has create permissions to folder
                FolderInfo folderInfo = null;
                using (var securityManager = new SecurityManager(dbContext.Connection, dbContext.Transaction))
                {
                    // skipSecurity swaps the authorization check for a plain lookup. folderInfo is
                    // still needed in both branches because its current ACL ID and assignment type
                    // feed the field check below.
                    if (!skipSecurity)
                        folderInfo = securityManager.AuthorizeFolder(user, uri, FolderAcl.Create, masterItemFields);
                    else
                        folderInfo = securityManager.GetFolderInfo(user, uri, FolderAcl.Create, masterItemFields);
                }

                HierarchyModule.HierarchyLevel level = HierarchyModule.HierarchyModule.Instance.GetNextFolderLevel(uri);
                bool isSpecialUser = IsSpecialTenantAdminUser(user);

                // The returned list replaces masterItemFields. The true argument marks creation,
                // while RepositoryModifyItemEx passes false.
                masterItemFields = CheckMasterFields_MasterItemFields(isSpecialUser, masterItemFields, level, user, true, folderInfo.CurrentAclId, folderInfo.AclAssignmentType);

                // Runs only when the repository has an ACL ID column and defaultAclId is nonzero.
                // Removing before adding leaves exactly one entry for each field. Example:
                // defaultAclId 42 ends with the current ACL ID field set to 42 and the inherit
                // field set to 0, whatever the field check produced.
                if (level.Repository.AclIdColumnExists && defaultAclId != 0)
                {
                    masterItemFields.RemoveAll(p => (p.Name == StaticStrings.OBJECT_CURRENT_ACL_ID_FIELD_NAME));
                    masterItemFields.Add(new NameValue(StaticStrings.OBJECT_CURRENT_ACL_ID_FIELD_NAME, defaultAclId));

                    masterItemFields.RemoveAll(p => (p.Name == StaticStrings.OBJECT_IS_INHERIT_ACL_FIELD_NAME));
                    masterItemFields.Add(new NameValue(StaticStrings.OBJECT_IS_INHERIT_ACL_FIELD_NAME, 0));
                }

                // The new item's ShortUrl is taken before Commit, and it is returned only if
                // Commit succeeds.
                string createdItemUri = HierarchyModule.HierarchyModule.Instance.CreateMasterItem(user, uri, masterItemFields, dbContext).ShortUrl;
                dbContext.Commit();

                return createdItemUri;
            }
        }

        /// <summary>
        /// Describes the fields of either the item's own level or its next folder level, in the
        /// repository field list's order. No authorization is done here. When the next level is
        /// requested and none exists, it throws ApplicationException naming the URI.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public List<NameValueEx> RepositoryGetItemInfo(string itemUri, bool getNextFolderLevelInfo)
        {
            NorneniaUser user = CurrentNorneniaUser;
            ItemURI uri = new ItemURI(itemUri);

            HierarchyLevel level = null;
            if (getNextFolderLevelInfo)
            {
                level = HierarchyModule.HierarchyModule.GetServices().GetNextFolderLevel(uri);
                if (level == null)
                    throw new ApplicationException(string.Format("No sub-levels found to specified uri : {0}", uri.ShortUrl));
            }
            else
            {
                level = HierarchyModule.HierarchyModule.GetServices().GetHierarchyLevel(uri.HierarchyID, uri.LevelID);
            }

            List<NameValueEx> nameValueExList = level.Repository.repositoryFieldList
                .Select(field => field.ToNameValueEx()).ToList();

            return nameValueExList;
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string RepositoryModifyItem(string itemUri, List<NameValue> masterItemFields)
        {
            // Null connection and transaction make RepositoryModifyItemEx open its own context.
            string createdItemUri = RepositoryModifyItemEx(new ItemUriUtil(itemUri).OriginalItemURI("WCF:RepositoryModifyItem"),
                masterItemFields, null, null);
            return createdItemUri;
        }

        /// <summary>
        /// Updates a master item after checking the Modify right. Unlike creation, it uses the
        /// item's own hierarchy level and runs the field check as a non-special user, with no ACL
        /// and Direct assignment. The security cache for the URI is cleared only after Commit
        /// succeeds, so a failed update leaves the cache as it was.
        /// </summary>
        public string RepositoryModifyItemEx(string itemUri, List<NameValue> masterItemFields, NorneniaDBConnection connection, IDbTransaction transaction)
        {
            try
            {

                NorneniaUser user = CurrentNorneniaUser;
                ItemURI uri = new ItemURI(itemUri);
                //Checking user permissions and acl credentials

                using (DBContext dbContext = ConfigurationFileManager.CreateOrShareConnection(connection, transaction, true))
                {
                    using (SecurityManager securityManager = new SecurityManager(dbContext.Connection, dbContext.Transaction))
                    {
                        // The fields are passed to the check along with the Modify right.
                        // folderInfo is not used afterwards.
                        FolderInfo folderInfo = securityManager.AuthorizeFolder(user, uri, new List<FolderAcl> { FolderAcl.Modify }, true, masterItemFields);
                    }
                    HierarchyModule.HierarchyLevel level = HierarchyModule.HierarchyModule.Instance.GetHierarchyLevel(uri.HierarchyID, uri.LevelID);

                    bool isSpecialUser = false;

                    masterItemFields = CheckMasterFields_MasterItemFields(isSpecialUser, masterItemFields, level, user, false, null, AclAssignmentType.Direct);

                    string createdItemUri = HierarchyModule.HierarchyModule.Instance.UpdateMasterItem(user, uri, masterItemFields, dbContext.Connection, dbContext.Transaction);
                    dbContext.Commit();
                    SecurityManager.CacheClearSecurity(itemUri);

                    return createdItemUri;
                }
            }
            catch (Exception e)
            {
                // Logs the failing URI with the exception, then `throw;` rethrows it with its
                // original stack trace.
                _log.Error($"An error occurred ModifyItem itemUri: {itemUri}", e);

                throw;
            }
        }

        /// <summary>
        /// Deletes a master item for good (the false flag) and returns DeleteMasterItem's result.
        /// The repository is looked up before the Delete right is checked. This static
        /// AuthorizeFolder takes the right before the URI, unlike the instance overload.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool RepositoryDeleteItem(string itemUri)
        {
            NorneniaUser user = CurrentNorneniaUser;
            ItemURI uri = new ItemURI(itemUri);

            HierarchyCommon.Repository repository = HierarchyModule.HierarchyModule.Instance.GetRepositoryForUri(uri);
            
            SecurityManager.AuthorizeFolder(user, FolderAcl.Delete, uri, null);

            return HierarchyModule.HierarchyModule.Instance.DeleteMasterItem(user, repository, uri, false);
        }

        /// <summary>
        /// Marks an item as deleted after checking the Delete right. The URI goes through
        /// OriginalItemURI, unlike RepositoryDeleteItem, which parses the string directly.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void RepositoryLogicalDeleteItem(string itemUri)
        {
            NorneniaUser user = CurrentNorneniaUser;
            ItemURI uri = new ItemUriUtil(itemUri).OriginalItemURI("WCF:RepositoryLogicalDeleteItem");
            HierarchyCommon.Repository repository = HierarchyModule.HierarchyModule.Instance.GetRepositoryForUri(uri);
            SecurityManager.AuthorizeFolder(user, FolderAcl.Delete, uri, null);

            HierarchyModule.HierarchyModule.Instance.LogicalDeleteMasterItem(user, repository, uri);
        }

        /// <summary>
        /// The URI must pass VerifyNoLink before being parsed. Restoring requires the same Delete
        /// right as deleting.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void RepositoryLogicalRestoreItem(string itemUri)
        {
            NorneniaUser user = CurrentNorneniaUser;
            ItemURI uri = new ItemUriUtil(itemUri).VerifyNoLink("WCF:RepositoryLogicalRestoreItem").ItemURI("WCF:RepositoryLogicalRestoreItem");

            HierarchyCommon.Repository repository = HierarchyModule.HierarchyModule.Instance.GetRepositoryForUri(uri);

            SecurityManager.AuthorizeFolder(user, FolderAcl.Delete, uri, null);

            HierarchyModule.HierarchyModule.Instance.LogicalRestoreMasterItem(user, repository, uri);
        }
    }
}
