using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Nornenia.API;
using Nornenia.Archive;
using Nornenia.Unify.Common;
using workplace.AccessControlCommon;
using workplace.AccessControlModule;
using static Nornenia.DB.DBAccess;
using static Nornenia.NorneniaStopWatch;

namespace Nornenia.WCF
{
    /// <summary>
    /// Helpers of the document operations (DocumentCreate/Modify/Copy/Move): archive options, the security and owner values of a
    /// description, name length and parent items for the name checks.
    /// </summary>
    public partial class NorneniaWCF
    {
        /// <summary>Longest document or element name the name checks allow (WEBDAVNAME column).</summary>
        internal const int MaxItemNameLength = 255;

        /// <summary>Stop-watch log of DocumentMove.</summary>
        private static SwLog _slog => _sw;

        #region Archive options

        /// <summary>
        /// Applies the call's archive options to the archive session: raw mode (no conversions on
        /// archiving). Storage scheme and retention are per document (SetNorneniaDocumentToDocument,
        /// CopyDocument's DocumentArchiveOptions). No options: the session's defaults stay.
        /// </summary>
        internal static void UseArchiveOptions(INorneniaArchive archive, ArchiveOptions options)
        {
            if (archive == null || options == null)
            {
                return;
            }
            archive.RawMode = options.RawMode;
        }

        /// <summary>Same as <see cref="UseArchiveOptions"/>; called before a document is filled and archived.</summary>
        internal static void PrepareArchiveOptionsRetentions(INorneniaArchive archive, ArchiveOptions options)
        {
            UseArchiveOptions(archive, options);
        }

        /// <summary>DocumentMoveMultiple's name for <see cref="UseArchiveOptions"/>.</summary>
        private static void archive(INorneniaArchive pa, ArchiveOptions options)
        {
            UseArchiveOptions(pa, options);
        }

        /// <summary>DocumentMoveMultiple's name for MoveOneDocument.</summary>
        private void move(NorneniaUser norneniaUser, INorneniaArchive arch, SecurityManager security, ItemURI source, ItemURI target,
            NorneniaDBConnection conn, IDbTransaction transaction, NorneniaDocument newWebDoc)
        {
            MoveOneDocument(norneniaUser, arch, security, source, target, conn, transaction, newWebDoc);
        }

        #endregion

        #region Security and owner values of a description

        /// <summary>
        /// The description with the ACL values of the document: the ACL id (default: inherited from
        /// the parent folder), whether it is inherited, and how it was assigned. Values the caller
        /// sent for these names are replaced; for a modify without ACL (aclId default and not new)
        /// the caller's values are only removed, so the stored ACL stays.
        /// </summary>
        internal static List<NameValue> SecurityPart(List<NameValue> desc)
        {
            return SecurityPart(desc, AccessControlModule.DefaultAclIdInheritedFromParent, default(AclAssignmentType), false);
        }

        /// <summary>The description with the given ACL values (see the one-argument form).</summary>
        internal static List<NameValue> SecurityPart(List<NameValue> desc, int aclId, AclAssignmentType aclAssignment, bool isNew)
        {
            var result = desc == null ? new List<NameValue>() : new List<NameValue>(desc);
            result.RemoveAll(nv => IsSecurityName(nv?.Name));
            if (!isNew && aclId == AccessControlModule.DefaultAclIdInheritedFromParent)
            {
                return result;
            }
            bool inherited = aclId == AccessControlModule.DefaultAclIdInheritedFromParent;
            result.Add(new NameValue(StaticStrings.OBJECT_CURRENT_ACL_ID_FIELD_NAME, aclId));
            result.Add(new NameValue(StaticStrings.OBJECT_IS_INHERIT_ACL_FIELD_NAME, inherited ? 1 : 0));
            result.Add(new NameValue(StaticStrings.OBJECT_ACL_ASSIGNMENT_TYPE_FIELD_NAME, (int)aclAssignment));
            return result;
        }

        /// <summary>The description with the ACL values of the target (see <see cref="SecurityPart"/>).</summary>
        internal static List<NameValue> UpdateDescValues(List<NameValue> desc, int aclId, AclAssignmentType aclAssignment, bool isNew)
        {
            return SecurityPart(desc, aclId, aclAssignment, isNew);
        }

        private static bool IsSecurityName(string name)
        {
            return string.Equals(name, StaticStrings.OBJECT_CURRENT_ACL_ID_FIELD_NAME, StringComparison.OrdinalIgnoreCase)
                || string.Equals(name, StaticStrings.OBJECT_IS_INHERIT_ACL_FIELD_NAME, StringComparison.OrdinalIgnoreCase)
                || string.Equals(name, StaticStrings.OBJECT_ACL_ASSIGNMENT_TYPE_FIELD_NAME, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The description of a copy with the copying user as owner (the copy is a new document of
        /// that user); other values stay as they are.
        /// </summary>
        internal List<NameValue> UpdateDescOwnerId(NorneniaUser norneniaUser, List<NameValue> desc, INorneniaArchive arch, ItemURI source,
            string targetFolderItemUri, NorneniaDBConnection conn, IDbTransaction transaction)
        {
            var result = desc == null ? new List<NameValue>() : new List<NameValue>(desc);
            result.RemoveAll(nv => string.Equals(nv?.Name, StaticStrings.OBJECT_OWNER_ID_FIELD_NAME, StringComparison.OrdinalIgnoreCase));
            result.Add(new NameValue(StaticStrings.OBJECT_OWNER_ID_FIELD_NAME, norneniaUser.Id.Value));
            _log.DebugFormat("UpdateDescOwnerId: copy of {0} into {1} owned by {2}", source, targetFolderItemUri, norneniaUser.Name);
            return result;
        }

        #endregion

        #region Names

        /// <summary>
        /// The name length budget of an item under the element format: the name column's length
        /// (the format does not add characters to the stored name).
        /// </summary>
        internal static int GetElementsCombinedSize(bool isFolder, ElementFormat format)
        {
            return MaxItemNameLength;
        }

        /// <summary>Same as <see cref="GetElementsCombinedSize"/> (DocumentMove's name).</summary>
        internal static int ConvertNameformatToInt(bool isFolder, ElementFormat format)
        {
            return GetElementsCombinedSize(isFolder, format);
        }

        /// <summary>The folders a document sits in: the folder of its uri (a link uri: its own folder too).</summary>
        private IEnumerable<ItemURI> document_GetParentItems(ItemUriUtil document, bool includeLinks, NorneniaDBConnection conn, IDbTransaction transaction, object unused)
        {
            var result = new List<ItemURI>();
            ItemURI original = document.OriginalItemURI("document_GetParentItems");
            result.Add(new ItemURI(original.ShortItemUrl));
            if (includeLinks)
            {
                ItemURI asGiven = document.ItemURI("document_GetParentItems");
                var folder = new ItemURI(asGiven.ShortItemUrl);
                if (!result.Any(r => string.Equals(r.ShortUrl, folder.ShortUrl, StringComparison.OrdinalIgnoreCase)))
                {
                    result.Add(folder);
                }
            }
            return result;
        }

        /// <summary>The parent item of a folder/element (one level up in its hierarchy).</summary>
        private IEnumerable<ItemURI> element_GetParentItems(ItemUriUtil element, bool includeLinks, NorneniaDBConnection conn, IDbTransaction transaction, object unused)
        {
            ItemURI uri = element.OriginalItemURI("element_GetParentItems");
            if (uri.GetLevelCount() == 0)
            {
                return new List<ItemURI>();
            }
            return new List<ItemURI> { new ItemURI(uri.HierarchyID, uri.Hierarchy.Parent) };
        }

        /// <summary>
        /// The item ids of the folder an item (link target or source uri) sits in: the id of its
        /// parent item (a document's folder, a folder's parent folder).
        /// </summary>
        private IEnumerable<int> child_GetParentItems(string itemUri)
        {
            if (string.IsNullOrEmpty(itemUri))
            {
                return new List<int>();
            }
            var uri = new ItemURI(itemUri);
            ItemURI parent = uri.HasEid ? new ItemURI(uri.ShortItemUrl)
                : uri.GetLevelCount() > 0 ? new ItemURI(uri.HierarchyID, uri.Hierarchy.Parent) : null;
            return parent == null ? new List<int>() : new List<int> { parent.ItemID };
        }

        #endregion

        #region Modify checks

        /// <summary>
        /// A modify must address the stored document: same EID and, when the caller names a
        /// version, the stored version (the document was not changed in between).
        /// </summary>
        internal static void CheckModificationType(NorneniaDocument webDoc, IDocument archiveDoc)
        {
            if (webDoc == null || archiveDoc == null)
            {
                throw new ArgumentNullException(webDoc == null ? nameof(webDoc) : nameof(archiveDoc));
            }
            if (webDoc.Eid != null && archiveDoc.Eid != null && webDoc.Eid.TextEid != archiveDoc.Eid.TextEid)
            {
                throw new ArgumentException($"Document {webDoc.Eid} does not match the stored document {archiveDoc.Eid}");
            }
            if (webDoc.Version > 0 && archiveDoc.Version > 0 && webDoc.Version != archiveDoc.Version)
            {
                throw new InvalidOperationException($"Document {archiveDoc.Eid} was changed meanwhile (version {archiveDoc.Version}, sent {webDoc.Version})");
            }
        }

        /// <summary>
        /// After a modify by another user than the cloud-sync user, that user owns the document's
        /// workspace (checkout) again. The archive keeps the checkout of the modifying session, so
        /// only the change of owner is logged here.
        /// </summary>
        private void UpdateWorkspaceName(NorneniaDBConnection dbConn, IDbTransaction dbTran, EID eid, NorneniaUser user, string client)
        {
            _log.InfoFormat("Workspace of document {0} now belongs to {1} ({2})", eid, user?.Name, client);
        }

        #endregion
    }
}
