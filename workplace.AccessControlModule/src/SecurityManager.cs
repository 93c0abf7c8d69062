/*
 * Decides whether a user holds requested document or folder rights on an item URI, or collects
 * every right the user holds there. Each entry point stores the request in instance fields
 * (rights, properties, itemUri, authorizeOps, current user) and calls preprocessRights to derive
 * flags. It then calls retrieveRights, which resolves the repository, may apply a security rule
 * through GetAclForRule, walks the folder ancestors and ends in resolveObjectSecurity,
 * resolveAclId, doesUserHaveRight or lookupPermissionTableAcl. Per-right answers are cached in
 * ServerCache under one shared dependency that CacheClearSecurity invalidates. Database commands
 * are created lazily on one connection and transaction and are released in Dispose.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Nornenia.API;
using Nornenia.Security;
using DocumentRights = Nornenia.Security.DocumentRights;
using workplace.AccessControlCommon;
using NorneniaDBConnection = Nornenia.DB.DBAccess.NorneniaDBConnection;
using NorneniaDBCommand = Nornenia.DB.DBAccess.NorneniaDBCommand;
using AclAssignmentType = workplace.AccessControlCommon.AclAssignmentType;
using HierarchyInfo = HierarchyCommon.HierarchyInfo;
using HierarchyLevelInfo = HierarchyCommon.HierarchyLevelInfo;
using HierarchyType = HierarchyCommon.HierarchyType;
using LevelType = HierarchyCommon.LevelType;
using Repository = HierarchyCommon.Repository;
using RepositoryField = HierarchyCommon.RepositoryField;
using AbstractRepositoryField = HierarchyCommon.AbstractRepositoryField;
using RepositoryObjectType = HierarchyCommon.RepositoryObjectType;
using RepositorySecurityMode = HierarchyCommon.RepositorySecurityMode;
using HierarchyLevel = HierarchyModule.HierarchyLevel;
using Services = HierarchyModule.Services;
using HierarchySiteType = Nornenia.Unify.Common.HierarchySiteType;

namespace workplace.AccessControlModule
{
    /// <summary>
    /// Keeps the state of one authorization in fields between calls, so the static helpers below
    /// each create a fresh instance inside a using block.
    /// </summary>
    public class SecurityManager : IDisposable
    {

        /// <summary>
        /// Separator placed between user id, ACL id and right id in the cache sub-keys built by
        /// getCacheSubKey.
        /// </summary>
        private const string urisep = "|";

        /// <summary>
        /// The URI being authorized, after links are followed. resolveObjectAclId compares it with
        /// its own argument to tell the requested item apart from the ancestor URIs visited by
        /// doesFolderLevelHaveAccessToRead.
        /// </summary>
        private ItemURI itemUri;
        /// <summary>
        /// Rights requested by the current call. preprocessRights and the permission lookups
        /// enumerate this sequence more than once.
        /// </summary>
        private IEnumerable<ObjectACL> rights;
        /// <summary>
        /// Requested rights minus Create. When it is empty in the folder branch of retrieveRights,
        /// the folder's CurrentAclId is reset to the inherited-from-parent value.
        /// </summary>
        private IEnumerable<ObjectACL> rightsExceptUpdateRight;
        /// <summary>
        /// The Create and Modify entries of the request. retrieveRights checks them against the ACL
        /// chosen by a security rule before any other check runs.
        /// </summary>
        private IEnumerable<ObjectACL> updateRights;
        /// <summary>
        /// Set by doesUserHaveRight to each denied right and by registerGrantedRight to each right
        /// it records. The Authorize* methods put it in the exception message.
        /// </summary>
        private ObjectACL lastFailedObjectAcl;
        /// <summary>
        /// True when Create is among the requested rights. For a new workflow document with no rule
        /// match, retrieveRights then uses the repository default ACL.
        /// </summary>
        private bool createRight;
        /// <summary>
        /// Set by preprocessRights when Modify is requested. Nothing in this class reads it after
        /// that.
        /// </summary>
        private bool modifyRightAllowed;
        /// <summary>
        /// Name/value pairs describing the item (e.g. FormatId and PRValue* entries). GetAclForRule
        /// passes them to the security rule procedure.
        /// </summary>
        private List<NameValue> properties;
        /// <summary>
        /// Set only when no properties were given and Create or Modify was requested.
        /// retrieveRights then throws, except in RetrieveRightList mode.
        /// </summary>
        private bool modifyRight;
        /// <summary>
        /// Either typeof(DocumentAcl) or typeof(FolderAcl), chosen from didTryAuthorizeDocument. It
        /// selects the branch taken in preprocessRights and retrieveRights.
        /// </summary>
        private Type rightsType;
        /// <summary>
        /// Representative right passed to resolveRepository. It follows the latest request entry
        /// until Read is seen, then stays Read.
        /// </summary>
        private ObjectACL firstRightAcl;
        /// <summary>
        /// Number of requested rights. The non-strict Read shortcut in retrieveRights applies only
        /// when this is 1.
        /// </summary>
        private int rightCount;
        /// <summary>
        /// True when Create, Modify or ChangePermissions is requested. It enables rule evaluation
        /// and skips the ancestor Read check on documents.
        /// </summary>
        private bool docCreatorHasUpdateRight;
        /// <summary>
        /// Shared connection; every command below is created on it.
        /// </summary>
        private NorneniaDBConnection dbConn;
        /// <summary>
        /// Optional transaction that every command is created with. It is null unless the
        /// two-argument constructor was used.
        /// </summary>
        private IDbTransaction dbTransaction;
        private NorneniaDBCommand sqlIsRightAllowed1;
        private NorneniaDBCommand sqlIsRightAllowedForOwner1;
        private NorneniaDBCommand sqlGetPermissionsForRightsNew1;
        private NorneniaDBCommand sqlGetPermissionsForRights1;
        private NorneniaDBCommand sqlPreprocessUserPermissions1;
        private NorneniaDBCommand sqlGetPermissionTableAcl1;
        private NorneniaDBCommand sqlCheckPermissionTableEntry1;
        private NorneniaDBCommand sqlPreprocessSecurityRulesGlobalDefaultAclId1;
        /// <summary>
        /// True for document checks and false for folder checks. It selects rightsType and the
        /// document flag passed to the primary-key lookups.
        /// </summary>
        private bool didTryAuthorizeDocument;
        /// <summary>
        /// Creator id read from the DocCreatorId column by resolveObjectAclId.
        /// resolveObjectSecurity compares it with the current user to pick the owner variant of the
        /// right check.
        /// </summary>
        private int? documentCreatorId;
        /// <summary>
        /// Decides how doesUserHaveRight and registerGrantedRight combine per-right results; see
        /// TryAuthorizeDocumentOps.
        /// </summary>
        private TryAuthorizeDocumentOps authorizeOps;
        private NorneniaUser CurrentUserField;
        /// <summary>
        /// Absolute lifetime of each cached per-right answer, in minutes.
        /// </summary>
        private int cacheDurationInMinutes = 5;
        /// <summary>
        /// Starts true. While true, the single-Read shortcut in retrieveRights is skipped and
        /// workflow document repositories are read row by row in resolveAclId.
        /// </summary>
        private bool strictDocumentCheck = true;
        /// <summary>
        /// Whether Dispose also releases the connection; true only when this instance took the
        /// connection from configuration.
        /// </summary>
        private bool disposeConnection = true;
        /// <summary>
        /// Per-right flags filled in RetrieveRightList mode and returned by RetrieveDocumentRights
        /// and RetrieveFolderRights.
        /// </summary>
        private DocumentRightList documentRightList = DocumentRightList.AllDenied;
        private FolderItemRightList folderItemRightList = FolderItemRightList.AllDenied;

        /// <summary>
        /// Uses the connection from the configuration manager and owns it, so Dispose releases it.
        /// </summary>
        public SecurityManager()
        {
            dbConn = wpcommon.ConfigurationFileManager.NorneniaDbConnection;
            disposeConnection = true;
        }

        /// <summary>
        /// Uses a caller-owned connection that Dispose leaves open.
        /// </summary>
        public SecurityManager(NorneniaDBConnection conn)
        {
            dbConn = conn;
            disposeConnection = false;
        }

        /// <summary>
        /// Uses a caller-owned connection and transaction. Every lazily created command joins the
        /// transaction, and Dispose releases neither of them.
        /// </summary>
        public SecurityManager(NorneniaDBConnection conn, IDbTransaction transaction)
        {
            dbConn = conn;
            dbTransaction = transaction;
            disposeConnection = false;
        }

        // Used to track if a global security change occurred
        public static ServerCacheDependency CacheDependencySecurity = ServerCache.AddDependency("PermissionsChanged", (string)null);

        /// <summary>
        /// Each sql* property creates its command on first use and reuses it afterwards. The
        /// prepared commands keep fixed parameters and only have values set per call. The plain
        /// commands are cleared and given new text before each use.
        /// </summary>
        private NorneniaDBCommand sqlIsRightAllowed
        {
            get { return sqlIsRightAllowed1 ?? (sqlIsRightAllowed1 = prepareSQLIsRightAllowed()); }
        }

        private NorneniaDBCommand sqlPreprocessSecurityRulesGlobalDefaultAclId
        {
            get { return sqlPreprocessSecurityRulesGlobalDefaultAclId1 ?? (sqlPreprocessSecurityRulesGlobalDefaultAclId1 = prepareSQLPreprocessSecurityRulesGlobalDefaultAclId()); }
        }

        private NorneniaDBCommand sqlIsRightAllowedForOwner
        {
            get { return sqlIsRightAllowedForOwner1 ?? (sqlIsRightAllowedForOwner1 = prepareSQLIsRightAllowedForOwner()); }
        }

        private NorneniaDBCommand sqlGetPermissionsForRightsNew
        {
            // Plain command; resolveObjectAclId clears its parameters and sets its text on each
            // use.
            get { return sqlGetPermissionsForRightsNew1 ?? (sqlGetPermissionsForRightsNew1 = dbConn.CreateCommand(dbTransaction)); }
        }

        private NorneniaDBCommand sqlGetPermissionsForRights
        {
            get { return sqlGetPermissionsForRights1 ?? (sqlGetPermissionsForRights1 = dbConn.CreateCommand(dbTransaction)); }
        }

        private NorneniaDBCommand sqlPreprocessUserPermissions
        {
            get { return sqlPreprocessUserPermissions1 ?? (sqlPreprocessUserPermissions1 = prepareSQLPreprocessUserPermissions()); }
        }

        private NorneniaDBCommand sqlGetPermissionTableAcl
        {
            get { return sqlGetPermissionTableAcl1 ?? (sqlGetPermissionTableAcl1 = dbConn.CreateCommand(dbTransaction)); }
        }

        private NorneniaDBCommand sqlCheckPermissionTableEntry
        {
            get { return sqlCheckPermissionTableEntry1 ?? (sqlCheckPermissionTableEntry1 = dbConn.CreateCommand(dbTransaction)); }
        }

        /// <summary>
        /// Must run before any right check, since the checks read CurrentUser for ids and cache
        /// keys.
        /// </summary>
        private void setCurrentUser(NorneniaUser user)
        {
            CurrentUserField = user;
        }

        /// <summary>
        /// Throws UserNotFoundException when no user has been set on this instance.
        /// </summary>
        public NorneniaUser CurrentUser
        {
            get
            {
                if (CurrentUserField == null)
                    throw new workplace.server.usermodule.UserNotFoundException("ERROR - CurrentUser lost after serialize");
                return CurrentUserField;
            }
        }

        /// <summary>
        /// The right named in the last failure, or the last right recorded as granted by
        /// registerGrantedRight.
        /// </summary>
        public ObjectACL LastUnauthorizedDocRight
        {
            get { return lastFailedObjectAcl; }
        }

        #region AuthorizeDocument

        /// <summary>
        /// Single-right form that requires the right; it throws UnauthorizedAccessException when
        /// the right is denied.
        /// </summary>
        public DocumentLink AuthorizeDocument(NorneniaUser user, ItemURI docUriOrLink, DocumentAcl documentRight, List<NameValue> properties = null)
        {
            List<DocumentAcl> documentRights = new List<DocumentAcl>() { documentRight };
            return AuthorizeDocument(user, docUriOrLink, documentRights, true, properties);
        }

        /// <summary>
        /// Returns the resolved document link when the check passes and throws otherwise.
        /// </summary>
        public DocumentLink AuthorizeDocument(NorneniaUser user, ItemURI docUriOrLink, List<DocumentAcl> documentRights, bool requireAllRights, List<NameValue> properties = null)
        {
            lastFailedObjectAcl = null;
            DocumentLink documentLink;
            if (TryAuthorizeDocument(user, docUriOrLink, documentRights, requireAllRights, out documentLink, properties))
                return documentLink;
            // A denial from a branch that records no right, such as an unresolvable EID, falls
            // back to the first requested right for the message.
            if (lastFailedObjectAcl == null)
                lastFailedObjectAcl = documentRights[0];
            throw new System.UnauthorizedAccessException(string.Format("User '{0}' do not have '{1}' rights to document '{2}'", user.Name, lastFailedObjectAcl.ToString(), docUriOrLink.ShortUrl));
        }

        /// <summary>
        /// Evaluates every document right one by one and returns the resulting flags. The bool
        /// result of the check is discarded because only documentRightList matters here.
        /// </summary>
        public DocumentRightList RetrieveDocumentRights(NorneniaUser user, ItemURI docUriOrLink, out DocumentLink documentLink, List<NameValue> properties = null)
        {
            // RetrieveRightList makes doesUserHaveRight and registerGrantedRight test every right
            // and record each answer, instead of stopping early.
            authorizeOps = TryAuthorizeDocumentOps.RetrieveRightList;
            List<DocumentAcl> documentRights = new List<DocumentAcl>() { DocumentAcl.ChangePermissions, DocumentAcl.Copy, DocumentAcl.Create, DocumentAcl.Cut, DocumentAcl.Delete, DocumentAcl.Modify, DocumentAcl.ModifyAnnotation, DocumentAcl.Print, DocumentAcl.Read, DocumentAcl.Save, DocumentAcl.SendByMail, DocumentAcl.StartWorkflow, DocumentAcl.View, DocumentAcl.ViewAnnotation, DocumentAcl.ViewOCR, DocumentAcl.ViewPDF, DocumentAcl.ViewTiff, DocumentAcl.SetReminder, DocumentAcl.Share };
            bool b = tryAuthorizeDocument(user, docUriOrLink, documentRights, true, out documentLink, properties);
            // Adds the rights that DocumentRightListExtensions derives from the recorded ones
            // before the list is returned.
            DocumentRightListExtensions.AppendHiddenDocumentRights(documentRightList);
            return documentRightList;
        }

        /// <summary>
        /// Sets the combining mode from requireAllRights on every call, then runs the shared
        /// document path.
        /// </summary>
        public bool TryAuthorizeDocument(NorneniaUser user, ItemURI docUriOrLink, List<DocumentAcl> documentRights, bool requireAllRights, out DocumentLink documentLink, List<NameValue> properties = null)
        {
            this.authorizeOps = requireAllRights ? TryAuthorizeDocumentOps.AuthorizeAllRights : TryAuthorizeDocumentOps.AuthorizeAnyRight;
            return tryAuthorizeDocument(user, docUriOrLink, documentRights, requireAllRights, out documentLink, properties);
        }

        /// <summary>
        /// Shared document path for the public methods. It stores the request in fields, derives
        /// flags and resolves the URI, then hands over to retrieveRights.
        /// </summary>
        private bool tryAuthorizeDocument(NorneniaUser user, ItemURI docUriOrLink, List<DocumentAcl> documentRights, bool requireAllRights, out DocumentLink documentLink, List<NameValue> properties = null)
        {
            this.rights = documentRights;
            this.properties = properties;
            // Follows a link to its target item. The result is kept both in the parameter and in
            // itemUri, which later helpers read.
            itemUri = docUriOrLink = docUriOrLink?.GetLinkedItemUri();
            didTryAuthorizeDocument = true;

            setCurrentUser(user);

            bool retVal = false;

            // Reached when RetrieveDocumentRights has not set the mode; it mirrors
            // TryAuthorizeDocument.
            if (authorizeOps == TryAuthorizeDocumentOps.NotInSet)
                authorizeOps = requireAllRights ? TryAuthorizeDocumentOps.AuthorizeAllRights : TryAuthorizeDocumentOps.AuthorizeAnyRight;

            // Clears flags left by an earlier call on this instance before any right is recorded.
            documentRightList = DocumentRightList.AllDenied;

            // Must run after rights, properties, didTryAuthorizeDocument and authorizeOps are set,
            // because it derives its flags from them.
            preprocessRights();
            documentLink = null;

            // Workflow URIs are not authorized by this path: after CheckEidInUri the result is
            // false.
            if (docUriOrLink.IsWorkflow)
            {
                docUriOrLink.CheckEidInUri();
                retVal = false;
            }
            else
            {
                // A non-desk URI without a hierarchy is replaced by the first URI registered for
                // its EID. When none exists the check fails with documentLink null.
                if (docUriOrLink.IsDesk == false && docUriOrLink.HierarchyID == 0)
                {
                    if (docUriOrLink.HasEid)
                    {
                        docUriOrLink = HierarchyModule.HierarchyModule.GetServices().GetFirstUriForEID(docUriOrLink.Eid);
                        if (docUriOrLink != null)
                        {
                            itemUri = docUriOrLink;
                        }
                        else
                        {
                            return false;
                        }
                    }
                }
                // allow create in desk for tenant user
                if ((documentRights.Count == 1) && (documentRights[0] == DocumentAcl.Create))
                {
                    // A request for Create alone on a desk URI succeeds without any database
                    // check. On other URIs it skips the EID check below and goes straight to
                    // retrieveRights.
                    if (docUriOrLink.IsDesk)
                        return true;
                }
                else if (docUriOrLink.HasEid)
                {
                    // Every request other than Create alone has its EID checked against the
                    // document repository of the URI.
                    HierarchyModule.HierarchyModule.GetServices().CheckEidAndDocumentRepositoryinUri(docUriOrLink);
                }

                FolderInfo dummy = null;
                // Only the document link is returned; the folder info filled along the way is
                // dropped.
                retVal = retrieveRights(docUriOrLink, out documentLink, out dummy, properties);
            }
            return retVal;
        }

        #endregion

        #region AuthorizeFolder
        /// <summary>
        /// Single-right folder form that requires the right; it throws UnauthorizedAccessException
        /// when denied.
        /// </summary>
        public FolderInfo AuthorizeFolder(NorneniaUser user, ItemURI uriOrLink, FolderAcl right, List<NameValue> properties = null)
        {
            List<FolderAcl> rights = new List<FolderAcl> { right };
            return AuthorizeFolder(user, uriOrLink, rights, true, properties);
        }

        /// <summary>
        /// Returns the folder info when the check passes, otherwise throws with the failed right in
        /// the message.
        /// </summary>
        public FolderInfo AuthorizeFolder(NorneniaUser user, ItemURI uriOrLink, List<FolderAcl> rights, bool requireAllRights, List<NameValue> properties = null)
        {
            FolderInfo folderInfo;
            if (TryAuthorizeFolder(user, uriOrLink, rights, requireAllRights, out folderInfo, properties))
                return folderInfo;
            if (lastFailedObjectAcl == null)
                lastFailedObjectAcl = rights[0];
            throw new System.UnauthorizedAccessException(string.Format("User '{0}' do not have '{1}' rights to document '{2}'", user.Name, uriOrLink.ToString(), lastFailedObjectAcl.ToString()));
        }

        /// <summary>
        /// Same check as AuthorizeFolder, but it returns the folder info instead of throwing. After
        /// a denial that may be null or partly filled.
        /// </summary>
        public FolderInfo GetFolderInfo(NorneniaUser user, ItemURI uriOrLink, FolderAcl right, List<NameValue> properties = null)
        {
            List<FolderAcl> rights = new List<FolderAcl> { right };
            FolderInfo folderInfo;
            if (TryAuthorizeFolder(user, uriOrLink, rights, true, out folderInfo, properties))
                return folderInfo;
            if (lastFailedObjectAcl == null)
                lastFailedObjectAcl = rights[0];
            return folderInfo;
        }

        /// <summary>
        /// Checks a document right on a folder URI. The check runs in folder mode, so the right is
        /// resolved against the folder chain and compared by RightId.
        /// </summary>
        public FolderInfo AuthorizeFolder(NorneniaUser user, ItemURI uriOrLink, DocumentAcl right, List<NameValue> properties = null)
        {
            List<DocumentAcl> rights = new List<DocumentAcl> { right };
            FolderInfo folderInfo;
            if (TryAuthorizeFolder(user, uriOrLink, rights, true, out folderInfo, properties))
                return folderInfo;
            if (lastFailedObjectAcl == null)
                lastFailedObjectAcl = rights[0];
            throw new System.UnauthorizedAccessException(string.Format("User '{0}' do not have '{1}' rights to document '{2}'", user.Name, uriOrLink.ToString(), lastFailedObjectAcl.ToString()));
        }

        /// <summary>
        /// Checks rights only against the default ACL of the hierarchy's repository: the document
        /// repository for DocumentStructure hierarchies, otherwise the folder repository.
        /// </summary>
        bool AuthorizeFolderHelper(ItemURI itemUri, IEnumerable<ObjectACL> rights, HierarchyInfo hInfo = null)
        {
            HierarchyModule.Services hService = HierarchyModule.HierarchyModule.GetServices();
            int repositoryId;
            // The hierarchy is looked up per tenant when a user is present and globally otherwise.
            if (hInfo == null)
            {
                NorneniaUser user = CurrentUser;
                if (user == null)
                    hInfo = hService.GetHierarchy(itemUri.HierarchyID);
                else
                    hInfo = hService.GetTenantHierarchy(CurrentUser.TenantId, itemUri.HierarchyID);
            }
            repositoryId = 0;
            if (hInfo.hierarchyType == HierarchyType.DocumentStructure)
            {
                repositoryId = hInfo.DocumentRepositoryId;
            }
            else
            {
                repositoryId = hInfo.FolderRepositoryId;
            }
            // A repository id of 0 or a default ACL id of 0 means no default ACL applies, and the
            // method grants the rights.
            if (repositoryId != 0)
            {
                Repository repository = hService.GetRepository(repositoryId, false);
                int defaultAclId = repository.defaultACLID;
                if (defaultAclId != 0)
                {
                    // Not an owner check; the result is cached under the item URI or, without one,
                    // under the ACL id.
                    return doesUserHaveRight(defaultAclId, rights, false, true, false);
                }
            }
            return true;
        }

        /// <summary>
        /// Folder counterpart of tryAuthorizeDocument. It runs in folder mode and returns the
        /// folder info via folderLink.
        /// </summary>
        public bool TryAuthorizeFolder(NorneniaUser user, ItemURI uriOrLink, IEnumerable<ObjectACL> rights, bool requireAllRights, out FolderInfo folderLink, List<NameValue> properties = null)
        {
            setCurrentUser(user);

            this.rights = rights;
            this.properties = properties;

            // Links are followed first, so all later lookups use the target item.
            itemUri = uriOrLink = uriOrLink?.GetLinkedItemUri();

            folderLink = null;
            didTryAuthorizeDocument = false;
            // Clears flags left by an earlier call before rights are recorded.
            folderItemRightList = FolderItemRightList.AllDenied;

            // The mode is only filled when still unset, so a mode set by an earlier call on this
            // instance stays in force.
            if (authorizeOps == TryAuthorizeDocumentOps.NotInSet)
                authorizeOps = requireAllRights ? TryAuthorizeDocumentOps.AuthorizeAllRights : TryAuthorizeDocumentOps.AuthorizeAnyRight;

            HierarchyInfo hInfo;
            HierarchyModule.Services hService = HierarchyModule.HierarchyModule.GetServices();
            if (user == null)
            {
                hInfo = hService.GetHierarchy(uriOrLink.HierarchyID);
            }
            else
            {
                hInfo = hService.GetTenantHierarchy(user.TenantId, uriOrLink.HierarchyID);
            }
            // DocumentStructure hierarchies are decided by the repository default ACL alone.
            // folderLink then stays null and preprocessRights is not run.
            if (hInfo.hierarchyType == HierarchyType.DocumentStructure)
            {
                return AuthorizeFolderHelper(uriOrLink, rights, hInfo);
            }

            preprocessRights();

            DocumentLink documentLink2 = null;
            // The document link produced on the way is discarded; only folderLink is returned.
            return retrieveRights(uriOrLink, out documentLink2, out folderLink, properties);
        }

        /// <summary>
        /// Records every folder and document right for a folder URI. Each right is sorted into
        /// folderItemRightList or documentRightList by its runtime type.
        /// </summary>
        public FolderItemRightList RetrieveFolderRights(NorneniaUser user, ItemURI uriOrLink, out DocumentRightList documentRights, List<NameValue> properties = null)
        {
            documentRights = new DocumentRightList();
            authorizeOps = TryAuthorizeDocumentOps.RetrieveRightList;
            List<ObjectACL> rights = new List<ObjectACL>() { FolderAcl.ChangePermissions, FolderAcl.Create, FolderAcl.Delete, FolderAcl.Modify, FolderAcl.Read, FolderAcl.Export, FolderAcl.ChangeFormat, FolderAcl.SetReminder, FolderAcl.Share, FolderAcl.StartWorkflow, FolderAcl.CreateExternalUser, DocumentAcl.ChangePermissions, DocumentAcl.Copy, DocumentAcl.Create, DocumentAcl.Cut, DocumentAcl.Delete, DocumentAcl.Modify, DocumentAcl.ModifyAnnotation, DocumentAcl.Print, DocumentAcl.Read, DocumentAcl.Save, DocumentAcl.SendByMail, DocumentAcl.StartWorkflow, DocumentAcl.View, DocumentAcl.ViewAnnotation, DocumentAcl.ViewOCR, DocumentAcl.ViewPDF, DocumentAcl.ViewTiff, DocumentAcl.SetReminder, DocumentAcl.Share };
            FolderInfo folderInfo;
            // The bool result is ignored; the recorded flags are the output.
            TryAuthorizeFolder(user, uriOrLink, rights, true, out folderInfo, properties);
            // Derived document rights are added before the list is handed out through
            // documentRights.
            DocumentRightListExtensions.AppendHiddenDocumentRights(documentRightList);
            documentRights = documentRightList;
            return folderItemRightList;
        }
        #endregion

        #region static methods

        /// <summary>
        /// Static helpers each run one check on a fresh, self-disposing instance using the
        /// configured connection. The Authorize* forms throw UnauthorizedAccessException on denial
        /// and the Try* forms return false.
        /// </summary>
        public static void AuthorizeDocument(NorneniaUser user, DocumentAcl docAcl, ItemURI docUri, List<NameValue> properties = null)
        {
            using (SecurityManager sm = new SecurityManager())
            {
                DocumentLink docLink = sm.AuthorizeDocument(user, docUri, docAcl, properties);
            }
        }

        public static void AuthorizeDocument(NorneniaUser user, List<DocumentAcl> documentRights, ItemURI docUriOrLink, bool requireAllRights, List<NameValue> properties = null)
        {
            using (SecurityManager sm = new SecurityManager())
            {
                DocumentLink docLink = sm.AuthorizeDocument(user, docUriOrLink, documentRights, requireAllRights, properties);
            }
        }

        public static void AuthorizeFolder(NorneniaUser user, DocumentAcl right, ItemURI uriOrLink, List<NameValue> properties = null)
        {
            using (SecurityManager sm = new SecurityManager())
            {
                sm.AuthorizeFolder(user, uriOrLink, right, properties);
            }
        }

        public static void AuthorizeFolder(NorneniaUser user, FolderAcl right, ItemURI uriOrLink, List<NameValue> properties = null)
        {
            using (SecurityManager sm = new SecurityManager())
            {
                sm.AuthorizeFolder(user, uriOrLink, right, properties);
            }
        }

        /// <summary>
        /// Single-right form of the static check; the right is required.
        /// </summary>
        public static bool TryAuthorizeDocument(NorneniaUser user, DocumentAcl documentRight, ItemURI docUriOrLink, List<NameValue> properties = null)
        {
            List<DocumentAcl> documentRights = new List<DocumentAcl>() { documentRight };
            return TryAuthorizeDocument(user, documentRights, docUriOrLink, properties);
        }

        /// <summary>
        /// Requires every listed right, because requireAllRights is passed as true.
        /// </summary>
        public static bool TryAuthorizeDocument(NorneniaUser user, List<DocumentAcl> documentRights, ItemURI docUriOrLink, List<NameValue> properties = null)
        {
            using (SecurityManager sm = new SecurityManager())
            {
                DocumentLink docLink;
                return sm.TryAuthorizeDocument(user, docUriOrLink, documentRights, true, out docLink, properties);
            }
        }

        /// <summary>
        /// Requires the single folder right on the given URI.
        /// </summary>
        public static bool TryAuthorizeFolder(NorneniaUser user, FolderAcl folderRight, ItemURI uriOrLink, List<NameValue> properties = null)
        {
            List<FolderAcl> rights = new List<FolderAcl> { folderRight };
            using (SecurityManager sm = new SecurityManager())
            {
                FolderInfo folderInfo;
                return sm.TryAuthorizeFolder(user, uriOrLink, rights, true, out folderInfo, properties);
            }
        }

        /// <summary>
        /// Checks Create directly on a given ACL id, with no URI involved. The cache key therefore
        /// falls back to the ACL id, and an id of 0 makes getCacheKey throw ArgumentNullException.
        /// </summary>
        public static void AuthorizeDocCreate(NorneniaUser user, int defaultAclId)
        {
            using (SecurityManager sm = new SecurityManager())
            {
                sm.setCurrentUser(user);
                // The mode is unset on this fresh instance, so doesUserHaveRight tests the right
                // and returns whether it was granted.
                bool isRightAllowed = sm.doesUserHaveRight(defaultAclId, new List<DocumentAcl> { DocumentAcl.Create }, false, true, false);
                if (!isRightAllowed)
                    throw new System.UnauthorizedAccessException("User " + user.Name + " does not have permission to crate documents");
            }
        }

        /// <summary>
        /// Builds the default assignment list for a global site: the Everyone group and the tenant
        /// admin group, each with all folder rights and all document rights.
        /// </summary>
        public static List<AssignedRights> GetDefaultGlobalSiteAssignedRights(int tenantId)
        {
            // global site
            Nornenia4Group everyonegroup = workplace.server.usermodule.UserModule.instance().manager().GetGroupInfo("Everyone");

            // global tenant admin group
            Nornenia4Group globalTenantAdminGroup = workplace.server.usermodule.UserModule.instance().manager().GetGroupInfo(PrincipalInfo.TenantAdminGroupName(tenantId));

            // Both entries below share these two set instances, so a change made through one entry
            // shows up in the other.
            HashSet<FolderRights> folderRights = new HashSet<FolderRights>();
            folderRights.Add(FolderRights.AllRights);
            HashSet<DocumentRights> documentRights = new HashSet<DocumentRights>();
            documentRights.Add(DocumentRights.AllRights);

            List<AssignedRights> al = new List<AssignedRights>();
            AssignedRights ar = new AssignedRights()
            {
                UserId = 0,
                GroupId = ((UserGroup)everyonegroup).ID,
                GroupDisplayName = ((UserGroup)everyonegroup).displayName,
                FolderRights = folderRights,
                DocumentRights = documentRights
            };
            al.Add(ar);

            AssignedRights ar2 = new AssignedRights()
            {
                UserId = 0,
                GroupId = ((UserGroup)globalTenantAdminGroup).ID,
                GroupDisplayName = ((UserGroup)globalTenantAdminGroup).displayName,
                FolderRights = folderRights,
                DocumentRights = documentRights
            };

            al.Add(ar2);

            return al;
        }

        /// <summary>
        /// Single-right form of the ACL check below.
        /// </summary>
        public static bool IsAclRightAllowed(NorneniaUser user, int aclID, ObjectACL aclRight, bool isOwner = false)
        {
            List<ObjectACL> aclRights = new List<ObjectACL>() { aclRight };
            return IsAclRightAllowed(user, aclID, aclRights, isOwner);
        }

        /// <summary>
        /// Checks rights on a given ACL id in RetrieveRightList mode, so every right is tested and
        /// the result is true when any right is granted. For example, Read granted and Modify
        /// denied returns true.
        /// </summary>
        public static bool IsAclRightAllowed(NorneniaUser user, int aclID, IEnumerable<ObjectACL> aclRights, bool isOwner = false)
        {
            using (SecurityManager sm = new SecurityManager())
            {
                sm.setCurrentUser(user);
                sm.authorizeOps = TryAuthorizeDocumentOps.RetrieveRightList;
                return sm.doesUserHaveRight(aclID, aclRights, isOwner, true, false);
            }
        }

        /// <summary>
        /// Refuses folder rights on a URI that has an EID (a document) by throwing. Otherwise the
        /// method returns true.
        /// </summary>
        public static bool EnsureRightsListForUri(ItemURI uri, List<AssignedRights> rights)
        {
            if (uri.HasEid)
            {
                foreach (AssignedRights assignedRights in rights)
                {
                    if (assignedRights.FolderRights != null && assignedRights.FolderRights.Count > 0)
                        throw new ApplicationException(string.Format("Folder rights can not be assigned to the document '{0}'.", uri.ShortUrl));
                }
            }
            return true;
        }

        /// <summary>
        /// Widens each assignment: Read adds ViewTiff, View, Print, Copy, Save, ViewAnnotation,
        /// ViewOCR and ViewPDF, plus ModifyAnnotation with Modify and Share with Create. Without
        /// Read nothing is added, so {Read, Create} gains the eight view rights and Share but not
        /// ModifyAnnotation.
        /// </summary>
        public static void AppendHiddenDocumentRights(ref List<AssignedRights> rights)
        {
            foreach (AssignedRights assignedRights in rights)
            {
                bool hasModify = false;
                bool hasRead = false;
                bool hasCreate = false;
                // The flags are gathered first, so the set is not changed while it is being
                // enumerated.
                foreach (DocumentRights right in assignedRights.DocumentRights)
                {
                    if (right == DocumentRights.Read)
                        hasRead = true;
                    else if (right == DocumentRights.Modify)
                        hasModify = true;
                    else if (right == DocumentRights.Create)
                        hasCreate = true;
                }
                if (hasRead)
                {
                    if (!assignedRights.DocumentRights.Contains(DocumentRights.ViewTiff))
                        assignedRights.DocumentRights.Add(DocumentRights.ViewTiff);
                    if (!assignedRights.DocumentRights.Contains(DocumentRights.View))
                        assignedRights.DocumentRights.Add(DocumentRights.View);
                    if (!assignedRights.DocumentRights.Contains(DocumentRights.Print))
                        assignedRights.DocumentRights.Add(DocumentRights.Print);
                    if (!assignedRights.DocumentRights.Contains(DocumentRights.Copy))
                        assignedRights.DocumentRights.Add(DocumentRights.Copy);
                    if (!assignedRights.DocumentRights.Contains(DocumentRights.Save))
                        assignedRights.DocumentRights.Add(DocumentRights.Save);
                    if (!assignedRights.DocumentRights.Contains(DocumentRights.ViewAnnotation))
                        assignedRights.DocumentRights.Add(DocumentRights.ViewAnnotation);
                    if (!assignedRights.DocumentRights.Contains(DocumentRights.ViewOCR))
                        assignedRights.DocumentRights.Add(DocumentRights.ViewOCR);
                    if (!assignedRights.DocumentRights.Contains(DocumentRights.ViewPDF))
                        assignedRights.DocumentRights.Add(DocumentRights.ViewPDF);
                    // Nested under Read: Modify alone adds nothing.
                    if (hasModify)
                    {
                        if (!assignedRights.DocumentRights.Contains(DocumentRights.ModifyAnnotation))
                            assignedRights.DocumentRights.Add(DocumentRights.ModifyAnnotation);
                    }
                    if (hasCreate)
                    {
                        if (!assignedRights.DocumentRights.Contains(DocumentRights.Share))
                            assignedRights.DocumentRights.Add(DocumentRights.Share);
                    }
                }
            }
        }

        /// <summary>
        /// The argument is not used; the whole security cache is dropped.
        /// </summary>
        public static void CacheClearSecurity(string itemUri)
        {
            CacheClearSecurity();
        }

        /// <summary>
        /// Invalidates the shared dependency. Every answer cached by doesUserHaveRight and
        /// registerGrantedRight is then dropped for all users and items.
        /// </summary>
        public static void CacheClearSecurity()
        {
            CacheDependencySecurity.Invalidate();
        }

        /// <summary>
        /// Rewrites the security system fields of a document description. The three fields are
        /// always removed, and AclId and AclAssignmentType are added back only when createDoc is
        /// true.
        /// </summary>
        public static List<NameValue> SetDefaultDocDescSecuritySystemFields(List<NameValue> documentDesc, int? aclId, AclAssignmentType aclAssignmentType = AclAssignmentType.None, bool createDoc = false)
        {
            if (documentDesc == null)
            {
                documentDesc = new List<NameValue>();
            }
            else
            {
                // Names are matched case-sensitively; DocCreatorId is removed and not added back.
                documentDesc.RemoveAll(_ => string.Equals(_.Name, "AclId") || string.Equals(_.Name, "AclAssignmentType") || string.Equals(_.Name, "DocCreatorId"));
            }
            if (createDoc)
            {
                // With no ACL id given, the new document inherits from its parent via the
                // inherited-from-parent value.
                documentDesc.Add(new NameValue("AclId", aclId.HasValue ? aclId.Value : AccessControlModule.DefaultAclIdInheritedFromParent));
                documentDesc.Add(new NameValue("AclAssignmentType", (int)aclAssignmentType));
            }
            return documentDesc;
        }

        #endregion

        #region private helper methods

        /// <summary>
        /// Clears every flag preprocessRights derives, so nothing from an earlier request on this
        /// instance leaks through.
        /// </summary>
        private void resetRightVariables()
        {
            rightCount = 0;
            modifyRight = false;
            createRight = false;
            modifyRightAllowed = false;
            firstRightAcl = null;
            docCreatorHasUpdateRight = false;
            updateRights = null;
            rightsExceptUpdateRight = null;
        }

        /// <summary>
        /// Derives, in a single pass over the request, the flags and subsets that retrieveRights
        /// needs.
        /// </summary>
        private void preprocessRights()
        {
            // The mode must be chosen by the caller first; without it the combining logic in
            // doesUserHaveRight would match no case.
            if (authorizeOps == TryAuthorizeDocumentOps.NotInSet)
                throw new ApplicationException("The authorization operation is not set for " + itemUri.ToString());

            rightsType = didTryAuthorizeDocument ? typeof(DocumentAcl) : typeof(FolderAcl);

            resetRightVariables();

            // Document and folder rights are both compared in the modify check, since the rights
            // type is only applied after it.
            foreach (ObjectACL right1 in rights)
            {
                rightCount++;
                // modifyRight is raised only when no properties were supplied.
                if (properties == null)
                {
                    if (right1 == DocumentAcl.Modify || right1 == DocumentAcl.Create || right1 == FolderAcl.Modify || right1 == FolderAcl.Create)
                        modifyRight = true;
                }
                if (rightsType == typeof(DocumentAcl))
                {
                    if (right1 == DocumentAcl.Create)
                        createRight = true;
                    else if (right1 == DocumentAcl.Modify)
                    {
                        modifyRightAllowed = true;
                    }
                    // Example: [Modify, Read, Delete] moves Modify, then Read, then stays Read;
                    // [Delete, Modify] ends at Modify.
                    if (firstRightAcl == null || firstRightAcl != DocumentAcl.Read)
                    {
                        firstRightAcl = right1;
                    }
                    if (right1 == DocumentAcl.Modify || right1 == DocumentAcl.Create || right1 == DocumentAcl.ChangePermissions)
                        docCreatorHasUpdateRight = true;
                }
                else if (rightsType == typeof(FolderAcl))
                {
                    if (right1 == FolderAcl.Create)
                        createRight = true;
                    else if (right1 == FolderAcl.Modify)
                    {
                        modifyRightAllowed = true;
                    }
                    if (firstRightAcl == null || firstRightAcl != FolderAcl.Read)
                    {
                        firstRightAcl = right1;
                    }
                    if (right1 == FolderAcl.Modify || right1 == FolderAcl.Create || right1 == FolderAcl.ChangePermissions)
                        docCreatorHasUpdateRight = true;
                }
            }

            // Collects the Create and Modify entries for the rule-ACL check in retrieveRights.
            if (rightsType == typeof(FolderAcl))
            {
                updateRights = rights
                    .Where(_ => (_ == FolderAcl.Create || _ == FolderAcl.Modify))
                    .ToList();
            }
            else
            {
                updateRights = rights
                    .Where(_ => (_ == DocumentAcl.Create || _ == DocumentAcl.Modify))
                    .ToList();
            }

            // In both branches the list becomes the requested rights minus Create, for the
            // matching rights type.
            if (!createRight)
            {
                if (rightsType == typeof(FolderAcl))
                {
                    rightsExceptUpdateRight = rights
                        .Where(_ => _ != FolderAcl.Create)
                        .ToList();
                }
                else if (rightsType == typeof(DocumentAcl))
                {
                    rightsExceptUpdateRight = rights
                        .Where(_ => _ != DocumentAcl.Create)
                        .ToList();
                }
            }
            else
            {
                if (rightsType == typeof(FolderAcl))
                {
                    rightsExceptUpdateRight = rights
                        .Where(_ => _ != FolderAcl.Create)
                        .ToList();
                }
                else if (rightsType == typeof(DocumentAcl))
                {
                    rightsExceptUpdateRight = rights
                        .Where(_ => _ != DocumentAcl.Create)
                        .ToList();
                }
            }
        }

        /// <summary>
        /// Finds the hierarchy level and repository whose security governs itemUri, together with
        /// its primary and foreign keys. Workflow URIs return with keys only, leaving level and
        /// repository null.
        /// </summary>
        private void resolveRepository(ObjectACL right, bool useShareDocument, out HierarchyLevel hLevel, out Repository repository, out List<NameValueEx> primaryKeys, out List<NameValueEx> foreignKeys)
        {
            hLevel = null;
            repository = null;
            primaryKeys = null;
            HierarchyModule.Services hService = HierarchyModule.HierarchyModule.GetServices();
            // Keys are computed before any branch, so every exit returns them, including the
            // workflow exit.
            primaryKeys = hService.GetTypedPrimaryKeyValuesForUri(itemUri, didTryAuthorizeDocument, useShareDocument, true);
            foreignKeys = hService.GetTypedForeignKeyValuesForUri(itemUri, didTryAuthorizeDocument, useShareDocument);
            if (itemUri.IsWorkflow)
                return;

            // A share URI is checked against the level it was shared from, not the share itself,
            // unless useShareDocument is set.
            if (itemUri.IsShare && !useShareDocument)
            {
                hLevel = hService.GetHierarchyLevel(itemUri.ShareHierarchyId, itemUri.ShareLevelId);
                repository = ((HierarchyLevelInfo)hLevel).Repository;
                primaryKeys = hService.GetTypedPrimaryKeyValuesForUri(itemUri, didTryAuthorizeDocument, false, true);
                return;
            }

            // Folder mode uses the URI's own level, moved to a creatable folder level when needed
            // and to the ancestor level when security is inherited.
            hLevel = hService.GetHierarchyLevel(itemUri.HierarchyID, itemUri.LevelID);
            if (!didTryAuthorizeDocument)
            {
                // Creating on the root or on a non-recursive level happens in its folder level,
                // and the method throws if the level has none.
                if (right == FolderAcl.Create)
                {
                    if (itemUri.IsRoot || !((HierarchyLevelInfo)hLevel).Recursive)
                    {
                        if (hLevel.HasFolderLevel)
                        {
                            hLevel = hLevel.FolderLevel;
                            repository = ((HierarchyLevelInfo)hLevel).Repository;
                        }
                        else
                        {
                            throw new ApplicationException(string.Format("The Uri '{0}' has no folder level in which a folder can be created.", itemUri.ToString()));
                        }
                    }
                }
                // A level whose repository inherits security is replaced by its ancestor level.
                if (((HierarchyLevelInfo)hLevel).Repository.SecurityMode == RepositorySecurityMode.InheritFromAncestor)
                {
                    hLevel = hLevel.AncestorLevel;
                }
                repository = ((HierarchyLevelInfo)hLevel).Repository;
                return;
            }

            // Document mode requires a document level, except for share URIs.
            if (!itemUri.IsShare)
            {
                if (!hLevel.HasDocumentLevel)
                    throw new ApplicationException(string.Format("The Uri '{0}' has EID and hierarchy structure level have only folders.", itemUri.ToString()));
            }
            // Document rights are governed by the repository of the document level under the URI's
            // level.
            hLevel = hLevel.DocumentLevel;
            repository = ((HierarchyLevelInfo)hLevel).Repository;
        }

        /// <summary>
        /// Walks from the URI's level up to, but not including, the root, one parent URI per step.
        /// The result is decided by the first level that denies or that passes with an explicit
        /// ACL, and true is returned when no level decides.
        /// </summary>
        private bool doesFolderLevelHaveAccessToRead(ItemURI uri, IEnumerable<ObjectACL> rights, ref FolderInfo folderInfo, bool restrictOnly = false)
        {
            HierarchyLevel hLevel = null;
            IEnumerable<ObjectACL> levelRights = rights;
            if (uri.IsShare)
            {
                hLevel = HierarchyModule.HierarchyModule.GetServices().GetHierarchyLevel(uri.ShareHierarchyId, uri.ShareLevelId);
            }
            else
            {
                hLevel = HierarchyModule.HierarchyModule.GetServices().GetHierarchyLevel(uri.HierarchyID, uri.LevelID);
            }

            // Stays null while each level passes with an inherited ACL. Example: folder C inherits
            // and passes, B has its own ACL that denies, so the result is false; A is then only
            // read.
            bool? result = null;
            for (; !hLevel.IsRoot; hLevel = hLevel.ParentLevel)
            {
                ItemURI parentUri = (ItemURI)uri.Parent;
                // Keys are taken in folder mode at every step, because each visited level is
                // treated as a folder.
                List<NameValueEx> primaryKeys = HierarchyModule.HierarchyModule.GetServices().GetTypedPrimaryKeyValuesForUri(uri, false, false, true);
                List<NameValueEx> foreignKeys = HierarchyModule.HierarchyModule.GetServices().GetTypedForeignKeyValuesForUri(uri, false, false);
                DocumentLink documentLink = null;
                int aclId = 0;
                // After the result is fixed, ancestor rows are only read, so an inherited ACL in
                // folderInfo can be filled from above.
                if (result.HasValue && itemUri != uri)
                {
                    int parentAclId = 0;
                    // The ACL id is not used. The call matters for what it writes into folderInfo,
                    // and for the exception it throws when no row exists.
                    resolveObjectAclId(((HierarchyLevelInfo)hLevel).Repository, primaryKeys, foreignKeys, ref documentLink, ref folderInfo, out parentAclId, uri, hLevel);
                }
                else if (!resolveObjectSecurity(uri, ((HierarchyLevelInfo)hLevel).Repository, primaryKeys, foreignKeys, levelRights, ref documentLink, ref folderInfo, out aclId, hLevel, restrictOnly))
                {
                    if (!result.HasValue)
                        result = false;
                }
                else if (aclId != AccessControlModule.DefaultAclIdInheritedFromParent)
                {
                    if (!result.HasValue)
                        result = true;
                }
                // Moves to the parent URI as the loop moves to the parent level.
                uri = parentUri;
            }
            // Every level passed with an inherited ACL, so access is granted.
            if (!result.HasValue)
                result = true;
            return result.Value;
        }

        /// <summary>
        /// Decides the rights for one item in its repository and reports the ACL id used. A
        /// NotSecure repository grants with ACL id 0, and an ACL id of 0 otherwise denies.
        /// </summary>
        private bool resolveObjectSecurity(ItemURI uri, Repository repository, List<NameValueEx> primaryKeys, List<NameValueEx> foreignKeys, IEnumerable<ObjectACL> rights, ref DocumentLink documentLink, ref FolderInfo folderInfo, out int aclId, HierarchyLevel hLevel, bool restrictOnly = false)
        {
            aclId = 0;
            Repository securityRepository = repository;
            // An inheriting repository takes its security settings from its ancestor repository.
            if (repository.SecurityMode == RepositorySecurityMode.InheritFromAncestor)
            {
                securityRepository = HierarchyModule.HierarchyModule.GetServices().GetRepository(repository.AncestorRepositoryId, false);
            }
            if (securityRepository.SecurityMode == RepositorySecurityMode.NotSecure)
                return true;

            bool ruleMatched = false;
            // RepositoryDefaultAcl uses the repository default directly. Other modes resolve the
            // ACL per item, which can report a rule match.
            if (securityRepository.SecurityMode != RepositorySecurityMode.RepositoryDefaultAcl)
            {
                aclId = resolveAclId(uri, rights, securityRepository, hLevel, primaryKeys, foreignKeys, out ruleMatched, ref documentLink, ref folderInfo);
            }
            else
            {
                aclId = securityRepository.defaultACLID;
            }
            // A rule match grants without a per-right ACL check.
            if (ruleMatched)
                return true;

            if (aclId != 0)
            {
                bool isOwner = false;
                // For documents with a known creator, the owner variant of the check is used when
                // the current user created the document.
                if (rightsType == typeof(DocumentAcl) && documentCreatorId.HasValue)
                {
                    isOwner = CurrentUser.Id.Value == documentCreatorId.Value;
                }
                return doesUserHaveRight(aclId, rights, isOwner, true, restrictOnly);
            }
            return false;
        }

        /// <summary>
        /// Cache entries are grouped by the item's short URL. Only when there is no item URI does
        /// the ACL id become the key, and 0 counts as missing.
        /// </summary>
        private string getCacheKey(int? aclId = null)
        {
            if (aclId == 0)
                aclId = null;
            string key = itemUri?.ShortUrl;
            if (key == null)
            {
                key = aclId.HasValue ? aclId.Value.ToString() : null;
                if (key == null)
                    throw new ArgumentNullException("itemUri");
            }
            return key;
        }

        /// <summary>
        /// Example: user 7, ACL 12, right 3 gives "7|12|3". Permission-table entries use ACL 0,
        /// giving "7|0|3".
        /// </summary>
        private string getCacheSubKey(int aclId, int rightId)
        {
            return string.Format("{0}{1}{2}{1}{3}", CurrentUser.Id.Value, urisep, aclId, rightId);
        }

        /// <summary>
        /// Tests each right against one ACL and combines the answers by authorizeOps. AllRights
        /// returns false at the first denial, AnyRight returns true at the first grant, and
        /// RetrieveRightList records every answer. Otherwise the result is true when any right was
        /// granted, and an empty request gives false.
        /// </summary>
        private bool doesUserHaveRight(int aclId, IEnumerable<ObjectACL> rights, bool isOwner, bool cacheResult = true, bool restrictOnly = false)
        {
            bool retVal = false;
            foreach (ObjectACL right1 in rights)
            {
                FolderAcl folderRight = null;
                bool hasRight = false;
                // The cached answer is tied to the item key as well, so the same ACL on another
                // item is looked up afresh.
                bool? cached = ServerCache.Get<bool?>((object)getCacheKey(aclId), getCacheSubKey(aclId, right1.RightId));
                if (!cached.HasValue)
                {
                    object result = null;
                    if (isOwner)
                    {
                        sqlIsRightAllowedForOwner.SetParamValue("AclId", aclId);
                        sqlIsRightAllowedForOwner.SetParamValue("RightId", right1.RightId);
                        sqlIsRightAllowedForOwner.SetParamValue("UserId", CurrentUser.Id.Value);
                        result = sqlIsRightAllowedForOwner.ExecuteScalar();
                    }
                    else
                    {
                        sqlIsRightAllowed.SetParamValue("AclId", aclId);
                        sqlIsRightAllowed.SetParamValue("RightId", right1.RightId);
                        sqlIsRightAllowed.SetParamValue("UserId", CurrentUser.Id.Value);
                        result = sqlIsRightAllowed.ExecuteScalar();
                    }
                    // A NULL result counts as denied. Otherwise only the value 1 grants.
                    if (result == DBNull.Value)
                        hasRight = false;
                    else
                        hasRight = Convert.ToInt32(result) == 1;

                    // Answers expire after cacheDurationInMinutes or when CacheClearSecurity
                    // invalidates the dependency.
                    if (cacheResult)
                    {
                        ServerCache.SetAbsolute(getCacheKey(aclId), hasRight, cacheDurationInMinutes, getCacheSubKey(aclId, right1.RightId), new ServerCacheDependency[] { CacheDependencySecurity });
                    }
                }
                else
                {
                    hasRight = cached.Value;
                }

                // With [Read, Print] under AllRights, Read granted and Print denied, the method
                // returns false here with Print recorded.
                if (!hasRight)
                    lastFailedObjectAcl = right1;
                // retVal only changes from false to true, so it means "some right was granted".
                if (!retVal)
                    retVal = hasRight;

                if (authorizeOps == TryAuthorizeDocumentOps.AuthorizeAllRights)
                {
                    if (!hasRight)
                        return false;
                }
                else if (authorizeOps == TryAuthorizeDocumentOps.AuthorizeAnyRight)
                {
                    // AnyRight stops at the first granted right, leaving later rights unchecked.
                    if (hasRight)
                        return true;
                }
                else if (authorizeOps == TryAuthorizeDocumentOps.RetrieveRightList)
                {
                    // With restrictOnly, Create and Modify flags can only be changed when already
                    // set, so a rule-restricted pass can remove them but not add them; other flags
                    // are overwritten.
                    DocumentAcl documentRight = null;
                    if ((documentRight = right1 as DocumentAcl) != null)
                    {
                        if (right1 == DocumentAcl.Create)
                        {
                            if (!restrictOnly || documentRightList.Create)
                                DocumentRightListExtensions.SetDocumentRightFlag(documentRightList, documentRight, hasRight);
                        }
                        else if (right1 == DocumentAcl.Modify)
                        {
                            if (!restrictOnly || documentRightList.ModifyAllowed)
                                DocumentRightListExtensions.SetDocumentRightFlag(documentRightList, documentRight, hasRight);
                        }
                        else
                        {
                            DocumentRightListExtensions.SetDocumentRightFlag(documentRightList, documentRight, hasRight);
                        }
                    }
                    else if ((folderRight = right1 as FolderAcl) != null)
                    {
                        if (right1 == FolderAcl.Create)
                        {
                            if (!restrictOnly || folderItemRightList.Create)
                                FolderItemRightListExtensions.SetFolderItemRightFlag(folderItemRightList, folderRight, hasRight);
                        }
                        else if (right1 == FolderAcl.Modify)
                        {
                            if (!restrictOnly || folderItemRightList.ModifyAllowed)
                                FolderItemRightListExtensions.SetFolderItemRightFlag(folderItemRightList, folderRight, hasRight);
                        }
                        else
                        {
                            FolderItemRightListExtensions.SetFolderItemRightFlag(folderItemRightList, folderRight, hasRight);
                        }
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Main decision path for both document and folder requests; it runs after
        /// preprocessRights. It may fill documentLink and folderInfo with the ACL data found.
        /// </summary>
        private bool retrieveRights(ItemURI inputUri, out DocumentLink documentLink, out FolderInfo folderInfo, List<NameValue> properties = null)
        {
            documentLink = null;
            folderInfo = null;

            // A root URI without EID and without update rights is decided by the repository
            // default ACL alone.
            if (itemUri.IsRoot)
            {
                if (!itemUri.HasEid && !docCreatorHasUpdateRight)
                    return AuthorizeFolderHelper(inputUri, rights, null);
            }

            // Create or Modify needs item properties so a security rule can be evaluated, except
            // when only listing rights.
            if (modifyRight && authorizeOps != TryAuthorizeDocumentOps.RetrieveRightList)
                throw new ApplicationException("Properties are required to authorize the modify or create right.");

            HierarchyLevel hLevel = null;
            Repository repository = null;
            List<NameValueEx> primaryKeys = null;
            List<NameValueEx> foreignKeys = null;

            if (rightsType == typeof(DocumentAcl))
            {
                // Only when strictDocumentCheck is false: a lone Read on a non-share URI without
                // EID succeeds at once (for workflow URIs only in hierarchy 0).
                if (!strictDocumentCheck)
                {
                    if (!inputUri.IsShare && rightCount == 1 && firstRightAcl == DocumentAcl.Read && !inputUri.HasEid)
                    {
                        if (!inputUri.IsWorkflow || inputUri.HierarchyID == 0)
                            return true;
                    }
                }
                // Both rights types resolve the governing repository from the representative
                // right.
                resolveRepository(firstRightAcl, false, out hLevel, out repository, out primaryKeys, out foreignKeys);
            }
            else if (rightsType == typeof(FolderAcl))
            {
                resolveRepository(firstRightAcl, false, out hLevel, out repository, out primaryKeys, out foreignKeys);
            }

            bool anyRuleDefined = false;
            bool ruleFolderInfoSet = false;
            FolderInfo ruleFolderInfo = null;

            // Security rules run only for non-share items when an update right is requested and
            // properties are supplied.
            if (!inputUri.IsShare && docCreatorHasUpdateRight && properties != null)
            {
                if (properties.Count > 0)
                {
                    AclAssignmentType ruleAssignmentType = AclAssignmentType.None;
                    // Returns the inherited-from-parent value unless the rule procedure produced
                    // an ACL, in which case anyRuleDefined is set.
                    int ruleAclId = GetAclForRule(properties, out ruleAssignmentType, out anyRuleDefined);
                    // A new workflow document with no rule ACL gets the repository default ACL
                    // instead of inheriting.
                    if (repository.repositoryObjectType == RepositoryObjectType.WorkFlowDocumentType)
                    {
                        if (ruleAclId == AccessControlModule.DefaultAclIdInheritedFromParent && createRight)
                            ruleAclId = repository.defaultACLID;
                    }
                    // The link is seeded with the rule result even when no rule matched.
                    documentLink = new DocumentLink(0, ruleAclId, ruleAclId, ruleAssignmentType, 0, 0);
                    if (anyRuleDefined)
                    {
                        // A rule that matched must produce a positive ACL id, otherwise the method
                        // throws.
                        if (ruleAclId > 0)
                        {
                            ruleFolderInfoSet = true;
                            ruleFolderInfo = folderInfo = new FolderInfo(ruleAclId, ruleAclId, ruleAssignmentType, 0, 0, 0);
                            // Update rights are checked against the rule ACL without caching,
                            // before the ancestor and item checks run.
                            if (updateRights != null && updateRights.Count() > 0)
                            {
                                bool isOwner = false;
                                // For an existing document the owner variant applies when the
                                // current user created it.
                                if (rightsType == typeof(DocumentAcl) && itemUri.HasEid)
                                {
                                    DocumentLink docLink = (DocumentLink)getInfo(itemUri, repository, primaryKeys);
                                    int? creatorId = docLink?.CreatorId;
                                    if (creatorId.HasValue)
                                        isOwner = CurrentUser.Id.Value == creatorId.Value;
                                }
                                bool hasUpdateRight = doesUserHaveRight(ruleAclId, updateRights, isOwner, false, false);
                                // Listing mode continues so that later checks can still record
                                // flags.
                                if (authorizeOps != TryAuthorizeDocumentOps.RetrieveRightList && !hasUpdateRight)
                                    return false;
                            }
                        }
                        else
                        {
                            throw new ApplicationException(string.Format("The security rule resolved an invalid AclId for '{0}'.", inputUri));
                        }
                    }
                }
            }

            // Document requests that are read-like need Read on every deciding ancestor folder
            // first.
            if (rightsType == typeof(DocumentAcl))
            {
                if (!inputUri.IsShare && !inputUri.IsWorkflow && !docCreatorHasUpdateRight)
                {
                    bool result = doesFolderLevelHaveAccessToRead(inputUri, new List<ObjectACL> { FolderAcl.Read }, ref folderInfo, false);
                    if (result == false)
                        return false;
                }
                // With an EID the document itself is checked. A matched rule makes the check
                // restrict-only, so it cannot add Create or Modify.
                if (itemUri.HasEid)
                {
                    int aclId = 0;
                    bool retVal = resolveObjectSecurity(inputUri, repository, primaryKeys, foreignKeys, rights, ref documentLink, ref folderInfo, out aclId, hLevel, anyRuleDefined);

                    // A share needs its shared document row as well, and the check fails when that
                    // row is missing.
                    if (itemUri.IsShare)
                    {
                        resolveRepository(firstRightAcl, true, out hLevel, out repository, out primaryKeys, out foreignKeys);
                        documentLink = (DocumentLink)getInfo(itemUri, repository, primaryKeys);
                        if (documentLink == null)
                            return false;
                    }
                    else if (documentLink == null)
                    {
                        // When no rule or row has produced a link yet, it is read from the
                        // document or workflow document table.
                        if (repository.repositoryObjectType == RepositoryObjectType.DocumentType
                            || repository.repositoryObjectType == RepositoryObjectType.WorkFlowDocumentType)
                        {
                            documentLink = (DocumentLink)getInfo(itemUri, repository, primaryKeys);
                        }
                    }

                    // A document that inherits its ACL is also checked against its folder chain
                    // with the requested rights, and it takes the deciding folder's ACL id.
                    if (documentLink?.AclId == AccessControlModule.DefaultAclIdInheritedFromParent)
                    {
                        if (!inputUri.IsShare)
                        {
                            bool result = doesFolderLevelHaveAccessToRead(inputUri, rights, ref folderInfo, false);
                            documentLink.AclId = folderInfo.AclId;
                            if (result == false)
                                return false;
                        }
                    }
                    return retVal;
                }

                // Without an EID the document rights are checked on the folder chain.
                if (doesFolderLevelHaveAccessToRead(inputUri, rights, ref folderInfo, false) == false)
                    return false;
                // Without a rule link, the result carries the inherited-from-parent ACL.
                if (documentLink == null)
                {
                    documentLink = new DocumentLink(0, AccessControlModule.DefaultAclIdInheritedFromParent, AccessControlModule.DefaultAclIdInheritedFromParent, AclAssignmentType.None, 0, 0);
                }
                return true;
            }

            // Folder requests are decided by the folder chain. A matched rule makes this pass
            // restrict-only.
            if (rightsType == typeof(FolderAcl))
            {
                bool retVal = doesFolderLevelHaveAccessToRead(inputUri, rights, ref folderInfo, anyRuleDefined);
                // A rule-chosen ACL replaces whatever the chain walk filled in.
                if (ruleFolderInfoSet)
                {
                    folderInfo = ruleFolderInfo;
                }
                else if (folderInfo == null)
                {
                    folderInfo = new FolderInfo(AccessControlModule.DefaultAclIdInheritedFromParent, AccessControlModule.DefaultAclIdInheritedFromParent, AclAssignmentType.None, 0, 0, 0);
                }
                else if (rightsExceptUpdateRight == null || rightsExceptUpdateRight.Count() == 0)
                {
                    // Example: a request of only [Create] leaves rightsExceptUpdateRight empty, so
                    // the current ACL becomes the inherited-from-parent value.
                    folderInfo.CurrentAclId = AccessControlModule.DefaultAclIdInheritedFromParent;
                }
                return retVal;
            }

            // Guards against a rights type other than the two handled above.
            throw new ArgumentException("The rights type is not supported.", rights.GetType().ToString());
        }

        /// <summary>
        /// Runs the site's security rule procedure to find an ACL for an item from its properties.
        /// Only group and personal sites have rules; everything else returns the
        /// inherited-from-parent value with anyRuleDefined false.
        /// </summary>
        public int GetAclForRule(List<NameValue> properties, out AclAssignmentType ruleAclAssignmentType, out bool anyRuleDefined)
        {
            anyRuleDefined = false;
            ruleAclAssignmentType = AclAssignmentType.None;
            int outvalue = AccessControlModule.DefaultAclIdInheritedFromParent;

            HierarchyLevel hLevel = HierarchyModule.HierarchyModule.GetServices().GetHierarchyLevel(itemUri.HierarchyID, itemUri.LevelID);
            HierarchyInfo hInfo = HierarchyModule.HierarchyModule.GetServices().GetHierarchy(itemUri.HierarchyID);

            // The root has no item of its own, so its folder level's repository supplies the rule
            // procedure.
            if (itemUri.IsRoot)
            {
                hLevel = hLevel.FolderLevel;
            }

            NorneniaDBCommand pc = null;
            // The procedure name is the repository owner, a fixed name and the site's table
            // prefix.
            if (hInfo.siteType == HierarchySiteType.GroupSite || hInfo.siteType == HierarchySiteType.PersonalSite)
            {
                pc = sqlPreprocessSecurityRulesGlobalDefaultAclId;
                pc.CommandText = ((HierarchyLevelInfo)hLevel).Repository.owner + ".WPSPPreprocessSecurityRulesGlobalDefaultAclId" + ((HierarchyLevelInfo)hLevel).Repository.GetSiteTableNamePrefix() + "";
            }
            else
            {
                return AccessControlModule.DefaultAclIdInheritedFromParent;
            }

            // All parameters are nulled first, so values from an earlier call on this reused
            // command do not leak in.
            for (int k = 0; k < pc.Parameters.Count; k++)
            {
                pc.SetParamValue(k, null);
            }

            // The first primary key must be numeric text, or Convert.ToInt32 throws.
            pc.SetParamValue("DocumentId", Convert.ToInt32(itemUri.FirstPrimaryKeyAsString));

            // An existing document passes its own EID. A document not yet stored gets a fresh GUID
            // string, and folders leave EID null.
            if (didTryAuthorizeDocument)
            {
                if (itemUri.HasEid)
                    pc.SetParamValue("EID", itemUri.Eid.DocID);
                else
                    pc.SetParamValue("EID", System.Guid.NewGuid().ToString());
            }

            // FormatId comes from the properties, matched case-insensitively. Failing that,
            // documents use their folder's FormatId and folders pass DBNull.
            NameValue fmtId = properties.FirstOrDefault(_ => string.Equals(_.Name, "FormatId", StringComparison.InvariantCultureIgnoreCase));
            if (fmtId == null)
            {
                if (didTryAuthorizeDocument)
                {
                    FolderInfo fInfo = GetFolderInfo(itemUri);
                    pc.SetParamValue("FormatId", fInfo.FormatId);
                }
                else
                {
                    pc.SetParamValue("FormatId", DBNull.Value);
                }
            }
            else
            {
                pc.SetParamValue("FormatId", Convert.ToInt64(fmtId.Value));
            }
            // Documents pass 2 and folders pass 1.
            pc.SetParamValue("ApplyRule", didTryAuthorizeDocument ? 2 : 1);

            #region set Custom Predefined Values
            // Every property whose name starts with one of these prefixes is passed to the
            // parameter of the same name.
            foreach (NameValue nv in properties)
                if (nv.Name.StartsWith("PRValue") || nv.Name.StartsWith("PDValue") || nv.Name.StartsWith("WPSChildFolderSecurity"))
                    pc.SetParamValue(nv.Name, nv.Value);
            #endregion set Custom Predefined Values

            pc.ExecuteNonQuery();
            // A non-null output ACL means a rule applied. Otherwise the item inherits from its
            // parent.
            object outputAclId = pc.GetParameterValueEx("outputAclId");
            if ((outputAclId != null) && (outputAclId != DBNull.Value))
            {
                outvalue = Convert.ToInt32(outputAclId);
                anyRuleDefined = true;
            }
            else
            {
                outvalue = AccessControlModule.DefaultAclIdInheritedFromParent;
            }

            // The assignment type is only taken when returned; otherwise it stays None.
            object outputAssignAclID = pc.GetParameterValueEx("outputAclAssignType");
            if ((outputAssignAclID != null) && (outputAssignAclID != DBNull.Value))
            {
                ruleAclAssignmentType = (AclAssignmentType)Convert.ToInt32(outputAssignAclID);
            }

            return outvalue;
        }

        /// <summary>
        /// Resolves the ACL id for a URI the way a Read check would, choosing document mode when
        /// the URI has an EID. Paths that reach the permission table read CurrentUser, so a user
        /// must have been set by an earlier call.
        /// </summary>
        public int GetAclId(ItemURI uri)
        {
            itemUri = uri = uri?.GetLinkedItemUri();
            IEnumerable<ObjectACL> rights;
            Repository repository = null;
            DocumentLink docLink = null;
            FolderInfo folderLink = null;
            bool ruleMatched = false;

            HierarchyLevel hLevel;
            HierarchyModule.Services hService = HierarchyModule.HierarchyModule.GetServices();
            // Keys are taken in document mode only for URIs with an EID.
            List<NameValueEx> primaryKeys = hService.GetTypedPrimaryKeyValuesForUri(uri, uri.HasEid, false, true);
            List<NameValueEx> foreignKeys = hService.GetTypedForeignKeyValuesForUri(uri, uri.HasEid, false);

            // Share URIs use the repository of the level they were shared from.
            if (uri.IsShare)
            {
                hLevel = hService.GetHierarchyLevel(uri.ShareHierarchyId, uri.ShareLevelId);
                repository = ((HierarchyLevelInfo)hLevel).Repository;
            }
            else
            {
                hLevel = hService.GetHierarchyLevel(uri.HierarchyID, uri.LevelID);
                if (uri.HasEid)
                {
                    if (hLevel.HasDocumentLevel == false)
                        throw new ApplicationException(string.Format("The Uri '{0}' has EID and hierarchy structure level have only folders.", uri.ToString()));
                    repository = ((HierarchyLevelInfo)hLevel.DocumentLevel).Repository;
                }
                else
                {
                    repository = ((HierarchyLevelInfo)hLevel).Repository;
                }
            }

            // Read stands in for the request; lookupPermissionTableAcl needs a right list to query
            // and cache by.
            if (uri.HasEid)
            {
                rights = new List<DocumentAcl> { DocumentAcl.Read };
            }
            else
            {
                rights = new List<FolderAcl> { FolderAcl.Read };
            }
            return resolveAclId(uri, rights, repository, hLevel, primaryKeys, foreignKeys, out ruleMatched, ref docLink, ref folderLink);
        }

        /// <summary>
        /// Returns the ACL id for one item, from the item row or from the permission table.
        /// ruleMatched is set when the caller may grant without an ACL check.
        /// </summary>
        private int resolveAclId(ItemURI uri, IEnumerable<ObjectACL> rights, Repository repository, HierarchyLevel hLevel, List<NameValueEx> primaryKeys, List<NameValueEx> foreignKeys, out bool ruleMatched, ref DocumentLink documentLink, ref FolderInfo folderInfo)
        {
            int aclId = 0;
            List<NameValue> customValues = new List<NameValue>();
            ruleMatched = false;

            // The item row is read when it stores the ACL or creator, when strict mode covers
            // workflow documents, or when preprocessed custom columns are needed for the
            // permission table.
            if ((repository.AclIdColumnExists && repository.SecurityMode == RepositorySecurityMode.DocumentManagerSecurity)
                || repository.docCreatorIdColumnExists
                || (strictDocumentCheck && repository.repositoryObjectType == RepositoryObjectType.WorkFlowDocumentType)
                || repository.SecurityMode == RepositorySecurityMode.PreProcessedPermissionTableMFR)
            {
                customValues = resolveObjectAclId(repository, primaryKeys, foreignKeys, ref documentLink, ref folderInfo, out aclId, uri, hLevel);
                // When the ACL is stored with the item, the row value is final. The
                // inherited-from-parent value is treated as a match, leaving the decision to the
                // ancestor walk.
                if (repository.AclIdColumnExists && repository.SecurityMode == RepositorySecurityMode.DocumentManagerSecurity)
                {
                    if (aclId == AccessControlModule.DefaultAclIdInheritedFromParent)
                        ruleMatched = true;
                    return aclId;
                }
            }

            bool entryFound = false;
            // customValues is empty unless the row was read above; only the preprocessed mode uses
            // it.
            aclId = lookupPermissionTableAcl(rights, repository, customValues, primaryKeys, out ruleMatched, out entryFound);
            return aclId;
        }

        /// <summary>
        /// Finds the ACL id for an item in its repository's permission table and, in preprocessed
        /// mode, records granted rights directly. ruleMatched reports that the request was
        /// satisfied, and entryFound that matching rows exist.
        /// </summary>
        internal int lookupPermissionTableAcl(IEnumerable<ObjectACL> rights, Repository repository, List<NameValue> customValues, List<NameValueEx> primaryKeys, out bool ruleMatched, out bool entryFound)
        {
            ruleMatched = false;
            entryFound = false;
            // A null right list yields ACL id 0.
            if (rights == null)
                return 0;

            if (repository.SecurityMode == RepositorySecurityMode.RepositoryDefaultAcl)
                return repository.defaultACLID;

            // Repositories storing the ACL with each item have no permission table to consult, so
            // this case throws.
            if (repository.SecurityMode == RepositorySecurityMode.DocumentManagerSecurity)
            {
                if (repository.AclIdColumnExists)
                    throw new ApplicationException(string.Format("The AclId of repository '{0}' is stored with the items and can't be resolved from the permission table.", repository.repositoryName));
            }

            List<int> grantedRightIds = new List<int>();
            List<ObjectACL> uncachedRights = new List<ObjectACL>();
            // Rights cached as granted are registered without a query. Registration can end the
            // search early with ACL id 0 and ruleMatched set.
            foreach (ObjectACL right1 in rights)
            {
                bool? cached = ServerCache.Get<bool?>((object)getCacheKey(), getCacheSubKey(0, right1.RightId));
                // A cached denial and a missing entry look alike here, so both are queried again.
                if (cached.GetValueOrDefault())
                {
                    if (registerGrantedRight(right1, right1.RightId, grantedRightIds, rights, ref ruleMatched, false))
                        return 0;
                }
                else
                {
                    uncachedRights.Add(right1);
                }
            }

            if (uncachedRights.Count > 0)
            {
                // These modes need the user's permissions prepared by the stored procedure before
                // the table is queried.
                if (repository.SecurityMode == RepositorySecurityMode.DocumentManagerSecurityWithOptimization || repository.SecurityMode == RepositorySecurityMode.PreProcessedPermissionTableMFR)
                {
                    preprocessUserPermissions();
                }

                // Both commands are reused, so parameters from the previous lookup are dropped
                // first.
                sqlGetPermissionTableAcl.Parameters.Clear();
                sqlCheckPermissionTableEntry.Parameters.Clear();

                string columns = "AclId";
                string sql = "select {0} from " + repository.owner + "." + repository.permissionTableName + " where ";
                string where = "";
                bool userIdGiven = false;

                // Preprocessed mode reads AclId and RightId rows that match the item's custom
                // column values, the user and the uncached right ids. The filter has the form
                // Col=<param> and (UserId=<param>) and RightId in (3,5).
                if (repository.SecurityMode == RepositorySecurityMode.PreProcessedPermissionTableMFR)
                {
                    columns += ", RightId";
                    int userId = CurrentUser.Id.Value;
                    // A custom UserId value replaces the current user in the filter and is not
                    // turned into a column condition.
                    foreach (NameValue nv in customValues)
                    {
                        if (string.Equals(nv.Name, "UserId", StringComparison.InvariantCultureIgnoreCase))
                        {
                            userId = Convert.ToInt32(nv.Value);
                            userIdGiven = true;
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(where))
                                where += " and ";

                            string paramName = "";
                            // The repository field of the same name supplies the parameter type,
                            // and string types also supply their length.
                            RepositoryField field = repository.repositoryFieldList[nv.Name];
                            DbType dbType = ((AbstractRepositoryField)field).DbType;
                            if (dbType == DbType.AnsiString || dbType == DbType.String || dbType == DbType.AnsiStringFixedLength || dbType == DbType.StringFixedLength)
                            {
                                paramName = sqlGetPermissionTableAcl.AddParameterIn(nv.Name, dbType, nv.Value, ((AbstractRepositoryField)field).DataLength);
                                sqlCheckPermissionTableEntry.AddParameterIn(nv.Name, dbType, nv.Value, ((AbstractRepositoryField)field).DataLength);
                            }
                            else
                            {
                                paramName = sqlGetPermissionTableAcl.AddParameterIn(nv.Name, dbType, nv.Value);
                                sqlCheckPermissionTableEntry.AddParameterIn(nv.Name, dbType, nv.Value);
                            }
                            where = where + nv.Name + "=" + paramName;
                        }
                    }

                    string userParam = sqlGetPermissionTableAcl.AddParameterIn("UserId", DbType.Int32, userId);
                    // The existence check is built before the user and right conditions are added.
                    // It therefore asks whether any row matches the item's custom values at all.
                    sqlCheckPermissionTableEntry.CommandText = string.Format(sql, "RightId") + where;

                    if (!string.IsNullOrEmpty(where))
                        where += " and ";
                    where += string.Format("(UserId={0}", userParam);

                    if (repository.SecurityMode == RepositorySecurityMode.PreProcessedPermissionTableMFR)
                    {
                        // When the repository enables it, rows for the everyone group and for the
                        // user's groups count as well.
                        if (repository.ExtendedProperty.UseGroupIdInPreprocessedSearch)
                        {
                            where += string.Format(" or UserId={0} or UserId in (select GroupId from {1}UserGroupMembers where UserId={2})",
                                sqlGetPermissionTableAcl.AddParameterIn("WorldGroupId", DbType.Int32, HierarchyModule.HierarchyModule.NorneniaWorldGroupId),
                                wpcommon.ConfigurationFileManager.NorneniaDbSchemaDot, userParam);
                        }
                    }
                    where += ")";
                    where = where + " and RightId in (" + string.Join(",", uncachedRights.Select(_ => _.RightId)) + ")";
                }
                else
                {
                    where = repository.GetPrimaryKeySQLClause(sqlGetPermissionTableAcl, primaryKeys, string.Empty);
                }

                // The column list fills the select. Modes other than the preprocessed one filter
                // by the item's primary keys only.
                sql = string.Format(sql, columns);
                sql += where;
                sqlGetPermissionTableAcl.CommandText = sql;

                // Each returned row grants its right. The first row's ACL id is kept as the
                // result.
                if (repository.SecurityMode == RepositorySecurityMode.PreProcessedPermissionTableMFR)
                {
                    int aclId = 0;
                    using (IDataReader dr = sqlGetPermissionTableAcl.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            entryFound = true;
                            int rowAclId = Nornenia.DB.DBAccess.ConvertValue<int>(dr, 0);
                            // Only the first row's ACL id is kept.
                            if (aclId == 0)
                                aclId = rowAclId;
                            int rightId = Nornenia.DB.DBAccess.ConvertValue<int>(dr, 1);
                            ObjectACL right1 = uncachedRights.FirstOrDefault(_ => _.RightId == rightId);
                            if (right1 != null)
                            {
                                if (registerGrantedRight(right1, rightId, grantedRightIds, rights, ref ruleMatched, true))
                                    return aclId;
                            }
                        }
                    }
                    // With no rows for this user, the existence check records whether the item has
                    // permission rows at all. It is skipped when an explicit user id was given.
                    if (!entryFound && !userIdGiven)
                    {
                        object o = sqlCheckPermissionTableEntry.ExecuteScalar();
                        if (o != null && o != DBNull.Value)
                            entryFound = true;
                    }
                    // Returns 0 when no row matched.
                    return aclId;
                }

                // Other modes expect exactly one ACL id per item and throw when it is missing.
                object value = sqlGetPermissionTableAcl.ExecuteScalar();
                if (value != null && value != DBNull.Value)
                    return Convert.ToInt32(value);

                throw new ApplicationException(string.Format("No AclId found in the permission table '{0}' for '{1}'.", repository.permissionTableName, primaryKeys));
            }
            // Reached when every right was cached as granted but registration did not end the
            // search, as in unset mode; the ACL id is 0.
            return 0;
        }

        /// <summary>
        /// Records one granted right and reports whether the request is now satisfied. Values read
        /// from the database are cached as granted under ACL 0.
        /// </summary>
        private bool registerGrantedRight(ObjectACL right, int rightId, List<int> grantedRightIds, IEnumerable<ObjectACL> rights, ref bool ruleMatched, bool cacheResult)
        {
            // The granted right is stored in lastFailedObjectAcl as well.
            lastFailedObjectAcl = right;
            if (cacheResult)
            {
                ServerCache.SetAbsolute(getCacheKey(), true, cacheDurationInMinutes, getCacheSubKey(0, right.RightId), new ServerCacheDependency[] { CacheDependencySecurity });
            }
            // AnyRight is satisfied by the first grant.
            if (authorizeOps == TryAuthorizeDocumentOps.AuthorizeAnyRight)
            {
                ruleMatched = true;
                return true;
            }
            // Duplicate right ids count once. Example: for rights with ids 1 and 2, rows granting
            // 1, 1 and then 2 complete the request at the third row.
            if (!grantedRightIds.Contains(rightId))
            {
                grantedRightIds.Add(rightId);
                if (authorizeOps == TryAuthorizeDocumentOps.RetrieveRightList)
                {
                    DocumentAcl documentRight = null;
                    FolderAcl folderRight = null;
                    if ((documentRight = right as DocumentAcl) != null)
                        DocumentRightListExtensions.SetDocumentRightFlag(documentRightList, documentRight, true);
                    else if ((folderRight = right as FolderAcl) != null)
                        FolderItemRightListExtensions.SetFolderItemRightFlag(folderItemRightList, folderRight, true);
                }
                // AllRights and RetrieveRightList are satisfied only once every requested right id
                // has been granted.
                if (authorizeOps == TryAuthorizeDocumentOps.AuthorizeAllRights || authorizeOps == TryAuthorizeDocumentOps.RetrieveRightList)
                {
                    if (rights.All(_ => grantedRightIds.Contains(_.RightId)))
                    {
                        ruleMatched = true;
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Checks that a stored Eid path refers to the given item. Shares are removed on both
        /// sides, the paths must agree over the stored path's levels, and the EIDs must be equal
        /// when the stored path has one.
        /// </summary>
        private static bool isUriPathMatching(string path, ItemURI itemUri)
        {
            ItemURI pathUri = new ItemURI(path);
            pathUri.Simplify();
            pathUri.RemoveShare();
            ItemURI simpleUri = new ItemURI(itemUri.SimpleUrl);
            simpleUri.RemoveShare();
            // Only the first levels of the stored path are compared, so a deeper item URI still
            // matches its stored prefix.
            if (!pathUri.IsPathEqual(simpleUri, pathUri.GetLevelCount()))
                return false;
            if (pathUri.HasEid)
                return pathUri.Eid.Equals(itemUri.Eid);
            return true;
        }

        /// <summary>
        /// Reads the item's security row (deleted flag, creators, stored ACL, custom columns) with
        /// one query. It fills documentLink or folderInfo for the requested item and only completes
        /// an inherited folderInfo for ancestors. It throws UnauthorizedAccessException when no row
        /// matches.
        /// </summary>
        private List<NameValue> resolveObjectAclId(Repository repository, List<NameValueEx> pkList, List<NameValueEx> fkList, ref DocumentLink documentLink, ref FolderInfo folderInfo, out int outputAclId, ItemURI itemUri, HierarchyLevel hLevel = null)
        {
            List<NameValue> customValues = new List<NameValue>();
            AclAssignmentType aclAssignmentType = AclAssignmentType.None;
            outputAclId = 0;

            // Example list for a folder repository with a deleted column, stored ACL and
            // CreatorId: "deleted,AclId,AclAssignmentType,CreatorId".
            string col = repository.repositoryObjectType == RepositoryObjectType.DocumentType || !repository.DeletedColumnExists ? "" : "deleted";

            StringBuilder columnsList = new StringBuilder(col);
            if (repository.docCreatorIdColumnExists)
            {
                if (columnsList.Length > 0)
                    columnsList.Append(",");
                columnsList.Append("DocCreatorId");
            }
            if (repository.AclIdColumnExists)
            {
                if (repository.SecurityMode == RepositorySecurityMode.DocumentManagerSecurity)
                {
                    if (columnsList.Length > 0)
                        columnsList.Append(",");
                    columnsList.Append("AclId");
                    columnsList.Append(",AclAssignmentType");
                }
            }

            if (repository.CreatorIdColumnExists)
            {
                if (columnsList.Length > 0)
                    columnsList.Append(",");
                columnsList.Append("CreatorId");
            }

            // Archive tree items also read their Eid path, which is checked against the URI below.
            if (hLevel.HierarchyType == HierarchyType.ArchiveTreeStructure)
            {
                if (columnsList.Length > 0)
                    columnsList.Append(",");
                columnsList.Append("Eid");
            }

            // DocCreatorId is skipped among the custom columns because it is added above when
            // present.
            if (repository.SecurityMode == RepositorySecurityMode.PreProcessedPermissionTableMFR)
            {
                foreach (var customColumn in repository.PreprocessedPermStructure.CustomColumns)
                {
                    if (!string.Equals(customColumn, "DocCreatorId", StringComparison.InvariantCultureIgnoreCase))
                    {
                        if (columnsList.Length > 0)
                            columnsList.Append(",");

                        columnsList.Append(customColumn);
                    }
                }
            }

            // Document and workflow document repositories keep these columns in their description
            // table.
            string containerName = repository.repositoryObjectType == RepositoryObjectType.DocumentType || repository.repositoryObjectType == RepositoryObjectType.WorkFlowDocumentType ? repository.fullDescTableName : repository.fullTableName;

            sqlGetPermissionsForRightsNew.Parameters.Clear();

            StringBuilder sbSql = new StringBuilder();
            sbSql.AppendFormat("select top 1 {0} from {1} ", columnsList, containerName);

            string hAlias = string.Empty;
            string HQuery = hAlias;
            // Levels defined by a where condition filter the table under the level name as alias.
            if (hLevel != null && !string.IsNullOrEmpty(hLevel.WhereCondition) && ((HierarchyLevelInfo)hLevel).LevelType != LevelType.DocumentLevel)
            {
                hAlias = hLevel.LevelName;
                HQuery = hAlias;
                sbSql.Append(hAlias);
                sbSql.Append(" where ");
                sbSql.Append(hLevel.WhereCondition);
                sbSql.Append(" and ");
            }
            else if (((HierarchyLevelInfo)hLevel).LevelType == LevelType.DocumentLevel && hLevel.HierarchyType != HierarchyType.DocumentStructure)
            {
                hAlias = hLevel.LevelName;
                HQuery = string.Format(" FolderLevelId={0} ", hLevel.ID);
                sbSql.Append(hAlias);
                // Example with level alias L, level table T and level id 9: " inner join T on L.Id
                // = T.DocId and  FolderLevelId=9 ".
                sbSql.AppendFormat(" inner join {0} on {2}.Id = {0}.DocId and {1}", ((HierarchyLevelInfo)hLevel).FullTableName, HQuery, hAlias);
                sbSql.Append(" where ");
            }
            else
            {
                sbSql.Append(" where ");
            }

            // Primary keys are qualified with the alias, and foreign keys use the folder-level
            // condition in its place.
            sbSql.Append(repository.GetPrimaryKeySQLClause(sqlGetPermissionsForRightsNew, pkList, hAlias));

            if (fkList != null && fkList.Count > 0)
            {
                sbSql.Append(" and ");
                sbSql.Append(repository.GetPrimaryKeySQLClause(sqlGetPermissionsForRightsNew, fkList, HQuery));
            }
            // Archive tree rows are only accepted while today's date lies between ValidFrom and
            // ValidTo.
            if (hLevel.HierarchyType == HierarchyType.ArchiveTreeStructure)
            {
                string homeFolderName = string.IsNullOrEmpty(hAlias) ? "" : hAlias + ".";
                sbSql.AppendFormat(" And Cast(GetDate() as Date) >= {0}ValidFrom AND Cast(GetDate() as Date) <= {0}ValidTo ", homeFolderName, sqlGetPermissionsForRightsNew.AddParameterIn("p_Date_Today", DbType.DateTime, DateTime.Now.Date.AddDays(1)), sqlGetPermissionsForRightsNew.AddParameterIn("p_Date_Now", DbType.DateTime, DateTime.Now), sqlGetPermissionsForRightsNew.AddParameterIn("p_Active", DbType.Int32, 1));
            }
            sqlGetPermissionsForRightsNew.CommandText = sbSql.ToString();
            using (IDataReader dr = sqlGetPermissionsForRightsNew.ExecuteReader())
            {
                bool hasRows = false;

                // The query uses top 1, so this loop body runs at most once.
                while (dr.Read())
                {
                    hasRows = true;
                    if (hLevel.HierarchyType == HierarchyType.ArchiveTreeStructure)
                    {
                        string val = Nornenia.DB.DBAccess.GetValue<string>(dr, "Eid", null);
                        if (string.IsNullOrEmpty(val))
                        {
                            throw new ArgumentException(string.Format("The repository has no Eid column or value of Eid is null. Can't process: '{0}'", itemUri));
                        }
                        // A stored path that does not match the requested item denies access.
                        if (!isUriPathMatching(val, itemUri))
                        {
                            throw new UnauthorizedAccessException(string.Format("User '{0}' do not have '{1}' rights to document '{2}'", CurrentUser.Name, this.itemUri.ToString(), firstRightAcl.ToString()));
                        }
                    }
                    // Each custom column must exist in the repository, and its value is collected
                    // for the permission-table filter.
                    if (repository.SecurityMode == RepositorySecurityMode.PreProcessedPermissionTableMFR)
                    {
                        foreach (string customColumn in repository.PreprocessedPermStructure.CustomColumns)
                        {
                            RepositoryField r = repository.repositoryFieldList.FirstOrDefault(_ => string.Equals(((AbstractRepositoryField)_).ColumnName, customColumn, StringComparison.InvariantCultureIgnoreCase));
                            if (r == null)
                            {
                                throw new ApplicationException(string.Format("The column name '{0}' not found in repository {1}", customColumn, repository.repositoryName));
                            }
                            customValues.Add(new NameValue(customColumn, Nornenia.DB.DBAccess.ConvertValue<object>(dr, customColumn)));
                        }
                    }
                    // Only document and workflow document repositories set the creator used for
                    // owner checks.
                    if (repository.docCreatorIdColumnExists)
                    {
                        if (repository.repositoryObjectType == RepositoryObjectType.DocumentType || repository.repositoryObjectType == RepositoryObjectType.WorkFlowDocumentType)
                            documentCreatorId = Nornenia.DB.DBAccess.ConvertValue<int>(dr, "DocCreatorId");
                    }
                    // Outside stored-ACL mode, outputAclId stays 0.
                    if (repository.AclIdColumnExists)
                    {
                        if (repository.SecurityMode == RepositorySecurityMode.DocumentManagerSecurity)
                        {
                            outputAclId = Nornenia.DB.DBAccess.ConvertValue<int>(dr, "AclId");
                            aclAssignmentType = (AclAssignmentType)Nornenia.DB.DBAccess.ConvertValue<int>(dr, "AclAssignmentType");
                        }
                    }

                    int CreatorId = 0;
                    if (repository.CreatorIdColumnExists)
                        CreatorId = Nornenia.DB.DBAccess.ConvertValue<int>(dr, "CreatorId");

                    int Deleted = repository.repositoryObjectType != RepositoryObjectType.DocumentType && repository.DeletedColumnExists ? Nornenia.DB.DBAccess.ConvertValue<int>(dr, "deleted") : 0;
                    if (repository.repositoryObjectType == RepositoryObjectType.FolderType || repository.repositoryObjectType == RepositoryObjectType.DocumentDeskType)
                    {
                        // The requested item gets a fresh folder info. An ancestor only fills an
                        // inherited ACL left by a lower level.
                        if (this.itemUri == itemUri)
                        {
                            folderInfo = new FolderInfo(outputAclId, outputAclId, aclAssignmentType, Deleted, CreatorId, 0);
                        }
                        else if (folderInfo != null)
                        {
                            if (folderInfo.AclId == AccessControlModule.DefaultAclIdInheritedFromParent)
                            {
                                folderInfo.AclId = outputAclId;
                                folderInfo.AclAssignmentType = aclAssignmentType;
                            }
                        }
                    }
                    else if (repository.repositoryObjectType == RepositoryObjectType.DocumentType)
                    {
                        // Only plain document repositories produce a link here; workflow documents
                        // get theirs through getInfo.
                        if (this.itemUri == itemUri)
                        {
                            documentLink = new DocumentLink(0, outputAclId, outputAclId, aclAssignmentType, Deleted, documentCreatorId.GetValueOrDefault());
                        }
                    }
                }
                // A missing row is treated as no access to the item.
                if (!hasRows)
                {
                    throw new UnauthorizedAccessException(string.Format("User '{0}' do not have '{1}' rights to document '{2}'", CurrentUser.Name, this.itemUri.ToString(), firstRightAcl.ToString()));
                }
            }
            return customValues;
        }

        /// <summary>
        /// Keys and level come from the itemUri field, so an earlier authorization on this instance
        /// must have set it. The argument supplies the EID for the document query.
        /// </summary>
        public DocumentLink GetDocumentLinkInfo(ItemURI uri)
        {
            List<NameValueEx> tPks = HierarchyModule.HierarchyModule.GetServices().GetTypedPrimaryKeyValuesForUri(itemUri, true, true, true);
            HierarchyLevel hl = HierarchyModule.HierarchyModule.GetServices().GetHierarchyLevel(itemUri.HierarchyID, itemUri.LevelID);
            return (DocumentLink)getInfo(uri, ((HierarchyLevelInfo)hl.DocumentLevel).Repository, tPks);
        }

        /// <summary>
        /// Keys and level come from the itemUri field; the folder repository of that level is read.
        /// </summary>
        public FolderInfo GetFolderInfo(ItemURI uri)
        {
            List<NameValueEx> tPks = HierarchyModule.HierarchyModule.GetServices().GetTypedPrimaryKeyValuesForUri(itemUri, false, true, true);
            HierarchyLevel hl = HierarchyModule.HierarchyModule.GetServices().GetHierarchyLevel(itemUri.HierarchyID, itemUri.LevelID);
            return (FolderInfo)getInfo(uri, ((HierarchyLevelInfo)hl).Repository, tPks);
        }

        /// <summary>
        /// Reads one row describing an item and returns it as a FolderInfo or DocumentLink. It
        /// returns null when no row exists or for other repository types.
        /// </summary>
        private ObjectInfo getInfo(ItemURI uri, Repository repository, List<NameValueEx> typedPks)
        {
            ObjectInfo objectInfo = null;
            sqlGetPermissionsForRights.Parameters.Clear();
            string sql = "";
            HierarchyModule.Services hService = HierarchyModule.HierarchyModule.GetServices();
            // A document row is found by EID in the description table, joined to the main table
            // and restricted to the URI's folder keys.
            if (repository.repositoryObjectType == RepositoryObjectType.DocumentType)
            {
                List<NameValueEx> ePks = hService.GetTypedPrimaryKeyValuesForUri(uri, false, true, false);
                sql = string.Format("select top 1 d.{0}, {1}, {2}, d.{3}, d.{4} from {5} f inner join {6} d on f.Id = d.Id where d.Eid={7}",
                    "deleted", repository.AclIdColumnExists ? "d.AclId" : "0 as AclId",
                    repository.AclIdColumnExists ? "d.AclAssignmentType" : "0 as AclAssignmentType",
                    "DynamicCaptureFormatId", "DocCreatorId", repository.fullTableName,
                    repository.fullDescTableName, sqlGetPermissionsForRights.AddParameterIn("EID", DbType.AnsiString, uri.Eid.DocID, 50));
                // Each folder key adds " and f.<name>=<param>"; string keys pass their data
                // length.
                foreach (NameValueEx nv in ePks) { sql += string.Format(" and f.{0}={1}", ((NameValue)nv).Name, nv.IsString ? sqlGetPermissionsForRights.AddParameterIn(((NameValue)nv).Name, nv.DbType, ((NameValue)nv).Value, nv.DataLength) : sqlGetPermissionsForRights.AddParameterIn(((NameValue)nv).Name, nv.DbType, ((NameValue)nv).Value)); }
            }
            else
            {
                // Workflow documents read DocId and DocCreatorId without FormatId, while other
                // repositories read deleted, CreatorId and FormatId.
                sql = string.Format("select {0}, {1}, {2}, {3}, {4}{5} from {6} where ",
                    repository.repositoryObjectType == RepositoryObjectType.WorkFlowDocumentType ? "DocId" : "deleted",
                    repository.AclIdColumnExists ? "AclId" : "0 as AclId",
                    repository.AclIdColumnExists ? "AclAssignmentType" : "0 as AclAssignmentType",
                    "DynamicCaptureFormatId",
                    repository.repositoryObjectType == RepositoryObjectType.WorkFlowDocumentType ? "DocCreatorId" : "CreatorId",
                    repository.repositoryObjectType == RepositoryObjectType.WorkFlowDocumentType ? string.Empty : ",FormatId",
                    repository.fullTableName);
                sql += repository.GetPrimaryKeySQLClause(sqlGetPermissionsForRights, typedPks, "");
            }

            sqlGetPermissionsForRights.CommandText = sql;

            using (IDataReader dr = sqlGetPermissionsForRights.ExecuteReader())
            {
                // Only the first row is used.
                if (dr.Read())
                {
                    int aclId = 0;
                    AclAssignmentType aclAssignmentType = AclAssignmentType.None;
                    if (repository.AclIdColumnExists)
                    {
                        aclId = Nornenia.DB.DBAccess.ConvertValue<int>(dr, "AclId");
                        aclAssignmentType = (AclAssignmentType)Nornenia.DB.DBAccess.ConvertValue<int>(dr, "AclAssignmentType");
                    }

                    int creatorId = 0;
                    if (repository.docCreatorIdColumnExists && (repository.repositoryObjectType == RepositoryObjectType.DocumentType || repository.repositoryObjectType == RepositoryObjectType.WorkFlowDocumentType))
                        creatorId = Nornenia.DB.DBAccess.ConvertValue<int>(dr, "DocCreatorId");
                    else if (repository.CreatorIdColumnExists)
                        creatorId = Nornenia.DB.DBAccess.ConvertValue<int>(dr, "CreatorId");

                    int docFormat = 0;
                    if (repository.repositoryObjectType == RepositoryObjectType.DocumentType)
                        docFormat = Nornenia.DB.DBAccess.ConvertValue<int>(dr, "DynamicCaptureFormatId");

                    // Folders and desks carry their format id. Documents carry the capture format,
                    // and the fifth value comes from the deleted flag for documents and from DocId
                    // for workflow documents.
                    if (repository.repositoryObjectType == RepositoryObjectType.FolderType || repository.repositoryObjectType == RepositoryObjectType.DocumentDeskType)
                    {
                        int FormatId = Nornenia.DB.DBAccess.ConvertValue<int>(dr, "FormatId");
                        objectInfo = new FolderInfo(aclId, aclId, aclAssignmentType, Nornenia.DB.DBAccess.ConvertValue<int>(dr, "deleted"), creatorId, FormatId);
                    }
                    else if (repository.repositoryObjectType == RepositoryObjectType.DocumentType || repository.repositoryObjectType == RepositoryObjectType.WorkFlowDocumentType)
                    {
                        string idcolumn = string.Empty;
                        if (repository.repositoryObjectType == RepositoryObjectType.WorkFlowDocumentType)
                            idcolumn = "DocId";
                        else if (repository.repositoryObjectType == RepositoryObjectType.DocumentType)
                            idcolumn = "deleted";
                        objectInfo = new DocumentLink(docFormat, aclId, aclId, aclAssignmentType, Nornenia.DB.DBAccess.ConvertValue<int>(dr, idcolumn), creatorId);
                    }
                }
            }
            return objectInfo;
        }

        /// <summary>
        /// Runs the stored procedure for the current user before a permission-table lookup in the
        /// optimized and preprocessed modes.
        /// </summary>
        private void preprocessUserPermissions()
        {
            sqlPreprocessUserPermissions.SetParamValue("Id", CurrentUser.Id.Value);
            sqlPreprocessUserPermissions.ExecuteNonQuery();
        }

        /// <summary>
        /// Creates the rule procedure command with every input it may receive; GetAclForRule sets
        /// the procedure name and values per call.
        /// </summary>
        private NorneniaDBCommand prepareSQLPreprocessSecurityRulesGlobalDefaultAclId()
        {
            NorneniaDBCommand pc = dbConn.CreateCommand(dbTransaction);

            pc.CommandType = CommandType.StoredProcedure;

            pc.AddParameterIn("DocumentId", DbType.Int32, 0);
            pc.AddParameterIn("EID", DbType.AnsiString, 50);
            pc.AddParameterIn("FormatId", DbType.Int64, 0);
            pc.AddParameterIn("ApplyRule", DbType.Int32, 0);

            // PRValue01–15 are strings of up to 4000 characters, 16–30 decimals and 31–40 dates.
            pc.AddParameterIn("PRValue01", DbType.String, "", 4000);
            pc.AddParameterIn("PRValue02", DbType.String, "", 4000);
            pc.AddParameterIn("PRValue03", DbType.String, "", 4000);
            pc.AddParameterIn("PRValue04", DbType.String, "", 4000);
            pc.AddParameterIn("PRValue05", DbType.String, "", 4000);
            pc.AddParameterIn("PRValue06", DbType.String, "", 4000);
            pc.AddParameterIn("PRValue07", DbType.String, "", 4000);
            pc.AddParameterIn("PRValue08", DbType.String, "", 4000);
            pc.AddParameterIn("PRValue09", DbType.String, "", 4000);
            pc.AddParameterIn("PRValue10", DbType.String, "", 4000);
            pc.AddParameterIn("PRValue11", DbType.String, "", 4000);
            pc.AddParameterIn("PRValue12", DbType.String, "", 4000);
            pc.AddParameterIn("PRValue13", DbType.String, "", 4000);
            pc.AddParameterIn("PRValue14", DbType.String, "", 4000);
            pc.AddParameterIn("PRValue15", DbType.String, "", 4000);
            pc.AddParameterIn("PRValue16", DbType.Decimal, 0);
            pc.AddParameterIn("PRValue17", DbType.Decimal, 0);
            pc.AddParameterIn("PRValue18", DbType.Decimal, 0);
            pc.AddParameterIn("PRValue19", DbType.Decimal, 0);
            pc.AddParameterIn("PRValue20", DbType.Decimal, 0);
            pc.AddParameterIn("PRValue21", DbType.Decimal, 0);
            pc.AddParameterIn("PRValue22", DbType.Decimal, 0);
            pc.AddParameterIn("PRValue23", DbType.Decimal, 0);
            pc.AddParameterIn("PRValue24", DbType.Decimal, 0);
            pc.AddParameterIn("PRValue25", DbType.Decimal, 0);
            pc.AddParameterIn("PRValue26", DbType.Decimal, 0);
            pc.AddParameterIn("PRValue27", DbType.Decimal, 0);
            pc.AddParameterIn("PRValue28", DbType.Decimal, 0);
            pc.AddParameterIn("PRValue29", DbType.Decimal, 0);
            pc.AddParameterIn("PRValue30", DbType.Decimal, 0);
            pc.AddParameterIn("PRValue31", DbType.DateTime, null);
            pc.AddParameterIn("PRValue32", DbType.DateTime, null);
            pc.AddParameterIn("PRValue33", DbType.DateTime, null);
            pc.AddParameterIn("PRValue34", DbType.DateTime, null);
            pc.AddParameterIn("PRValue35", DbType.DateTime, null);
            pc.AddParameterIn("PRValue36", DbType.DateTime, null);
            pc.AddParameterIn("PRValue37", DbType.DateTime, null);
            pc.AddParameterIn("PRValue38", DbType.DateTime, null);
            pc.AddParameterIn("PRValue39", DbType.DateTime, null);
            pc.AddParameterIn("PRValue40", DbType.DateTime, null);

            // The procedure returns the chosen ACL and its assignment type through these outputs.
            pc.AddParameterOut("outputAclId", DbType.Int32);
            pc.AddParameterOut("outputAclAssignType", DbType.Int32);

            return pc;
        }

        /// <summary>
        /// Builds a scalar function call whose result of 1 means the right is granted. The
        /// everyone-group id is fixed when the command is created; the other values are set per
        /// call.
        /// </summary>
        private NorneniaDBCommand prepareSQLIsRightAllowed()
        {
            NorneniaDBCommand pc = dbConn.CreateCommand(dbTransaction);
            string sql = string.Format("select {0}WPFNIsAclRightAllowed({1}, {2}, {3}, {4})",
                wpcommon.ConfigurationFileManager.NorneniaDbSchemaDot,
                pc.AddParameterIn("AclId", DbType.Int32, 0),
                pc.AddParameterIn("RightId", DbType.Int32, 0),
                pc.AddParameterIn("UserId", DbType.Int32, 0),
                pc.AddParameterIn("EveryoneGroupId", DbType.Int32, HierarchyModule.HierarchyModule.NorneniaWorldGroupId));
            pc.CommandText = sql;
            return pc;
        }

        /// <summary>
        /// Owner variant of the right check, with an extra owner group parameter fixed when the
        /// command is created.
        /// </summary>
        private NorneniaDBCommand prepareSQLIsRightAllowedForOwner()
        {
            NorneniaDBCommand pc = dbConn.CreateCommand(dbTransaction);
            string sql = string.Format("select {0}WPFNIsAclRightAllowedForOwner({1}, {2}, {3}, {4}, {5})",
                wpcommon.ConfigurationFileManager.NorneniaDbSchemaDot,
                pc.AddParameterIn("AclId", DbType.Int32, 0),
                pc.AddParameterIn("RightId", DbType.Int32, 0),
                pc.AddParameterIn("UserId", DbType.Int32, 0),
                pc.AddParameterIn("EveryoneGroupId", DbType.Int32, HierarchyModule.HierarchyModule.NorneniaWorldGroupId),
                pc.AddParameterIn("OwnerGroupId", DbType.Int32, -1));
            pc.CommandText = sql;
            return pc;
        }

        /// <summary>
        /// The UI culture's two-letter language is captured once, when the command is first
        /// created.
        /// </summary>
        private NorneniaDBCommand prepareSQLPreprocessUserPermissions()
        {
            NorneniaDBCommand pc = dbConn.CreateCommand(dbTransaction);
            pc.CommandType = CommandType.StoredProcedure;
            pc.CommandText = wpcommon.ConfigurationFileManager.NorneniaDbSchemaDot + "WPSPGetFolderIDForDocumentID";
            pc.AddParameterIn("Id", DbType.Int32, 0);
            // Later culture changes on the thread do not reach this reused command.
            pc.AddParameterIn("ThreadCulture", DbType.AnsiString, System.Threading.Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName);
            return pc;
        }

        #endregion

        /// <summary>
        /// Releases every command this instance created. The connection is released only when this
        /// instance took it from configuration, and that constructor leaves the transaction null.
        /// </summary>
        public void Dispose()
        {
            if (sqlPreprocessUserPermissions1 != null)
            {
                sqlPreprocessUserPermissions1.Dispose();
            }
            if (sqlIsRightAllowed1 != null)
            {
                sqlIsRightAllowed1.Dispose();
            }
            if (sqlIsRightAllowedForOwner1 != null)
            {
                sqlIsRightAllowedForOwner1.Dispose();
            }
            if (sqlGetPermissionsForRightsNew1 != null)
            {
                sqlGetPermissionsForRightsNew1.Dispose();
            }
            if (sqlGetPermissionsForRights1 != null)
            {
                sqlGetPermissionsForRights1.Dispose();
            }
            if (sqlCheckPermissionTableEntry1 != null)
            {
                sqlCheckPermissionTableEntry1.Dispose();
            }
            if (sqlGetPermissionTableAcl1 != null)
            {
                sqlGetPermissionTableAcl1.Dispose();
            }
            if (sqlIsRightAllowed1 != null)
            {
                sqlIsRightAllowed1.Dispose();
            }
            if (sqlPreprocessSecurityRulesGlobalDefaultAclId1 != null)
            {
                sqlPreprocessSecurityRulesGlobalDefaultAclId1.Dispose();
            }
            if (disposeConnection)
            {
                if (dbTransaction != null)
                    dbTransaction.Dispose();
                if (dbConn != null)
                    dbConn.Dispose();
            }
        }

        /// <summary>
        /// How per-right answers combine. NotInSet must be replaced before preprocessRights;
        /// AuthorizeAllRights stops at the first denial; AuthorizeAnyRight stops at the first
        /// grant; RetrieveRightList checks everything and records flags.
        /// </summary>
        private enum TryAuthorizeDocumentOps
        {
            NotInSet = 0,
            AuthorizeAllRights = 1,
            AuthorizeAnyRight = 2,
            RetrieveRightList = 3
        }
    }
}
