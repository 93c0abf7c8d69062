using System;
using System.Collections.Generic;
using System.ServiceModel;
using inPoint.Common;
using Nornenia.API;
using Nornenia.Archive;
using Nornenia.Security;
using workplace.AccessControlModule;

namespace Nornenia.WCF
{
    /// <summary>
    /// INorneniaWCF operations written from their contract, their neighbours (DocumentIsNameUnique*, DoCheckout, WebDavGetSharedDocuments) and the
    /// module calls that exist (HierarchyModule, wpcommon.NorneniaArchiveHelper).
    /// </summary>
    public partial class NorneniaWCF
    {
        #region Name checks (obsolete operations, still published)

        [Obsolete("This method was replaced with UnifyWCF.ElementIsNameUnique! Will be removed after 2020.4!", true)]
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public NameUniqueResult ItemIsNameUnique(string parentUri, string webDavName)
        {
            parentUri = (string)new ItemUriUtil(parentUri).OriginalItemURI("ItemIsNameUnique");
            // Same as DocumentIsNameUnique: no cap on the attempts to find a free name.
            int limit = int.MaxValue;
            return ToNameUniqueResult(HierarchyModule.HierarchyModule.Instance.ItemIsNameUnique(parentUri, webDavName, limit, null, null));
        }

        [Obsolete("This method was replaced with ItemIsNameUnique! Will be removed after 2020.2!", true)]
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string ItemIsNameUniqueForCreate(string parentUri, string newItemName)
        {
            parentUri = (string)new ItemUriUtil(parentUri).OriginalItemURI("ItemIsNameUniqueForCreate");
            return HierarchyModule.HierarchyModule.Instance.ItemIsNameUniqueForCreate(parentUri, newItemName, null, null);
        }

        [Obsolete("This method was replaced with ItemIsNameUnique! Will be removed after 2020.2!", true)]
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string ItemIsNameUniqueForUpdate(string itemUri, string itemName)
        {
            itemUri = (string)new ItemUriUtil(itemUri).OriginalItemURI("ItemIsNameUniqueForUpdate");
            return HierarchyModule.HierarchyModule.Instance.ItemIsNameUniqueForUpdate(itemUri, itemName, null, null);
        }

        /// <summary>
        /// The old share name check knows only the name; it checks it as a folder share name
        /// (UnifyWCF.HierarchyShareIsNameUnique decides document/folder from the uri).
        /// </summary>
        [Obsolete("This method was replaced with UnifyWCF.HierarchyShareIsNameUnique! Will be removed after 2020.4!", true)]
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public NameUniqueResult HierarchyShareIsNameUnique(string webDavName)
        {
            return ToNameUniqueResult(HierarchyModule.HierarchyModule.Instance.ShareIsNameUnique(webDavName, false, int.MaxValue));
        }

        #endregion

        #region Shares, hierarchy items, recycle bin

        /// <summary>
        /// Deletes the share item behind shareUri (UnifyWCF.ShareRemove updates the item status
        /// when this returns true).
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool HierarchyRemoveShare(string shareUri)
        {
            NorneniaUser user = CurrentNorneniaUser;
            ItemURI itemUri = CreateItemUri(shareUri, false, false, "HierarchyRemoveShare");
            if (!itemUri.IsShare)
            {
                throw new ArgumentException($"'{shareUri}' is not a share uri", nameof(shareUri));
            }
            _log.DebugFormat("{0}: HierarchyRemoveShare({1})", user.Name, shareUri);
            return HierarchyModule.HierarchyModule.Instance.HierarchyShareDelete(itemUri, user);
        }

        /// <summary>For inPoint.Admin only: clears the hierarchy item's content (folder syncs).</summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void ItemClearContents(string textUri)
        {
            NorneniaUser user = CurrentNorneniaUser;
            EnsureUserIsTenantAdminOrRoot(user, user.TenantId, $"Only an administrator may clear the contents of {textUri}.");
            ItemURI itemUri = CreateItemUri(textUri, true, false, "ItemClearContents");
            HierarchyModule.HierarchyModule.GetServices().ItemClearContents(user, itemUri.ShortUrl);
        }

        /// <summary>Recycle-bin entries the current user deleted (archives of the user's tenant and tenant 0).</summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public List<RecycleBinEntry> RecycleBinList()
        {
            return HierarchyModule.HierarchyModule.GetServices().ListRecycleBinItemsUser(CurrentNorneniaUser);
        }

        /// <summary>All recycle-bin entries of the archives of the user's tenant and tenant 0.</summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public List<RecycleBinEntry> RecycleBinListAll()
        {
            return HierarchyModule.HierarchyModule.GetServices().ListRecycleBinItemsAll(CurrentNorneniaUser);
        }

        /// <summary>
        /// The current user's folder rights on itemUri together with the document rights that
        /// the folder grants (one pass of SecurityManager.RetrieveFolderRights).
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public FolderDocumentRights HierarchyFolderRights(string itemUri)
        {
            NorneniaUser user = CurrentNorneniaUser;
            ItemURI uri = CreateItemUri(itemUri, true, false, "HierarchyFolderRights");
            using (var securityManager = new SecurityManager())
            {
                DocumentRightList documentRights;
                FolderItemRightList folderRights = securityManager.RetrieveFolderRights(user, uri, out documentRights);
                return new FolderDocumentRights(folderRights, documentRights);
            }
        }

        #endregion

        #region Document lock

        /// <summary>
        /// Locks (checks out) the document for the current user; userMachineName is recorded as the
        /// check-out machine, as DoCheckout does with the host name.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void DocumentLock(string itemTextUri, string userMachineName)
        {
            NorneniaUser user = CurrentNorneniaUser;
            ItemURI itemUri = CreateItemUri(itemTextUri, true, true, "DocumentLock");
            if (!itemUri.HasEid)
            {
                throw new ArgumentException($"'{itemTextUri}' does not name a document", nameof(itemTextUri));
            }
            SecurityManager.AuthorizeDocument(user, DocumentAcl.Modify, itemUri, null);
            INorneniaArchive archive = wpcommon.NorneniaArchiveHelper.ConnectForUser(user, userMachineName);
            CheckOutStatus status = archive.CheckOut(itemUri.Eid);
            _log.DebugFormat("{0}: DocumentLock({1}, {2}) -> {3}", user.Name, itemTextUri, userMachineName, status);
        }

        /// <summary>Unlocks (checks in) a document locked with DocumentLock.</summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void DocumentUnlock(string itemTextUri)
        {
            NorneniaUser user = CurrentNorneniaUser;
            ItemURI itemUri = CreateItemUri(itemTextUri, true, true, "DocumentUnlock");
            if (!itemUri.HasEid)
            {
                throw new ArgumentException($"'{itemTextUri}' does not name a document", nameof(itemTextUri));
            }
            SecurityManager.AuthorizeDocument(user, DocumentAcl.Modify, itemUri, null);
            INorneniaArchive archive = wpcommon.NorneniaArchiveHelper.ConnectForUser(user);
            archive.CheckIn(itemUri.Eid);
            _log.DebugFormat("{0}: DocumentUnlock({1})", user.Name, itemTextUri);
        }

        #endregion

        #region Admin: hierarchy formats, field references

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public void HierarchyCreateDefaultResultFormat(int hierarchyId)
        {
            NorneniaUser user = CurrentNorneniaUser;
            EnsureUserIsTenantAdminOrRoot(user, user.TenantId, $"Only an administrator may create the default result formats of hierarchy {hierarchyId}.");
            HierarchyModule.HierarchyModule.GetServices().CreateDefaultResultFormat(hierarchyId);
        }

        /// <summary>The hierarchy levels (as text) that use the repository field.</summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public List<string> GetFieldLevelReferences(int repositoryFieldId)
        {
            NorneniaUser user = CurrentNorneniaUser;
            EnsureUserIsTenantAdminOrRoot(user, user.TenantId, $"Only an administrator may list the references of repository field {repositoryFieldId}.");
            List<int> referencedLevelIds;
            return HierarchyModule.HierarchyModule.Instance.GetFieldLevelReferences(repositoryFieldId, out referencedLevelIds);
        }

        #endregion
    }
}
