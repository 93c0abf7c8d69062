/*
 * Exposes workflow service operations that share a folder or document, remove a share, and move a
 * document into another folder of the same structure. The two share operations turn integer-keyed
 * permission maps into user- and group-keyed maps, settle the share name through
 * GetUniqueShareName, and hand the result to ShareElement or ShareDocument. The move operation
 * checks both item URIs, the rights on each and the target element format, then edits field
 * values, the WebDav name and the status flags before passing a rebuilt document to
 * norneniaWcf.DocumentMove. Every operation turns any exception into a fault through
 * BuildFaultException, with the item URI in its message.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO.Compression;
using System.Linq;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Web;
using System.Web;
using Nornenia.Archive;
using Nornenia.Archive.API;
using Nornenia.Common;
using Nornenia.Notification;
using Nornenia.Security;
using Nornenia.Unify.Common;
using Nornenia.WCF;
using Nornenia.API;
using inPoint.Common;
using inPoint.Web.Secure;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.ServiceModel.Activation;
using System.Web.Hosting;
using Nornenia.Extensions;
using System.Data;
using inPoint.Common.Utils;
using DocumentRights = Nornenia.Security.DocumentRights;
using inPoint.Jobs;

namespace Nornenia.Unify.WCF
{
    public partial class UnifyWcf : IUnifyWcf, IUnifyFeed
    {
        /// <summary>
        /// Shares a folder with the given users and groups. When shareForever is true, shareUntil
        /// is ignored and ElementShareInfo.SharedForever is stored instead. A null or empty
        /// permission map leaves the matching property of the share info unset.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string Workflow_ShareFolder(string itemUri, string shareName, DateTime shareUntil, bool shareForever, Dictionary<int, ElementAllowedActions> userPermissions, Dictionary<int, ElementAllowedActions> groupPermissions, bool makeShareNameUnique, bool disableMailNotification = false)
        {
            log.MyInfo(ServerConfig.LogInfo, "");
            log.Debug(() => $"Workflow_ShareFolder(): ");

            string returnValue = string.Empty;

            try
            {
                // GetUniqueShareName runs inside the initializer, before any permission is built.
                // A name clash with makeShareNameUnique false therefore throws ArgumentException
                // here, and the catch below turns it into a fault before anything is shared.
                ElementShareInfo elementShareInfo = new ElementShareInfo
                {
                    ItemUri = itemUri,
                    SharedName = GetUniqueShareName(itemUri, shareName, makeShareNameUnique),
                    SharedUntil = shareForever ? ElementShareInfo.SharedForever : shareUntil
                };
                if (userPermissions != null && userPermissions.Count > 0)
                {
                    // The map is created as soon as the input has entries. If every entry is then
                    // skipped by the filter, an empty dictionary is stored rather than null.
                    elementShareInfo.UserPermissions = new Dictionary<UnifyUser, ElementAllowedActions>();
                    foreach (var userPermission in userPermissions)
                    {
                        // Entries with a non-positive ID or a null permission set are dropped
                        // silently. For example, {0: a, 5: b, 7: null} yields a single entry, for
                        // user 5.
                        if (userPermission.Key > 0 && userPermission.Value != null)
                        {
                            elementShareInfo.UserPermissions.Add(new UnifyUser() { ID = userPermission.Key }, userPermission.Value);
                        }
                    }
                }
                // Groups follow the same rules as users: the map exists only for non-empty input,
                // and IDs <= 0 or null values are skipped.
                if (groupPermissions != null && groupPermissions.Count > 0)
                {
                    elementShareInfo.GroupPermissions = new Dictionary<UnifyGroup, ElementAllowedActions>();
                    foreach (var groupPermission in groupPermissions)
                    {
                        if (groupPermission.Key > 0 && groupPermission.Value != null)
                        {
                            elementShareInfo.GroupPermissions.Add(new UnifyGroup() { ID = groupPermission.Key }, groupPermission.Value);
                        }
                    }
                }
               
                // The string from ShareElement is passed back to the caller unchanged.
                returnValue = ShareElement(elementShareInfo, disableMailNotification);
            }
            catch (Exception ex)
            {
                // Every failure, including the ArgumentException from GetUniqueShareName, reaches
                // the caller as a fault that names the item URI.
                throw BuildFaultException(ex, "Error in Workflow_ShareFolder() " + itemUri.ToStringEx(), "");
            }

            log.MyInfo(ServerConfig.LogInfo, "");
            log.Debug(() => $"Workflow_ShareFolder(). Returning: ");

            return returnValue;
        }

        /// <summary>
        /// A null result from HierarchyShareIsNameUnique is taken to mean the name is free, so it
        /// is kept as given. Otherwise the method returns the recommended alternative when
        /// uniqueness was requested, or throws.
        /// </summary>
        private string GetUniqueShareName(string itemUri, string shareName, bool makeShareNameUnique)
        {
            NameUnique nameUnique = HierarchyShareIsNameUnique(itemUri, shareName);
            if (nameUnique == null)
            {
                return shareName;
            }
            else
            {
                if (makeShareNameUnique)
                {
                    return nameUnique.RecommendedName;
                }
                else
                {
                    throw new ArgumentException("Share name must be unique.");
                }
            }
        }


        /// <summary>
        /// Works like Workflow_ShareFolder, but builds a DocumentShareInfo with
        /// DocumentAllowedActions and calls ShareDocument. The same filtering applies: IDs &lt;= 0
        /// and null actions are skipped, and shareForever overrides shareUntil.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string Workflow_ShareDocument(string itemUri, string shareName, DateTime shareUntil, bool shareForever, Dictionary<int, DocumentAllowedActions> userPermissions, Dictionary<int, DocumentAllowedActions> groupPermissions, bool makeShareNameUnique, bool disableMailNotification = false)
        {
            log.MyInfo(ServerConfig.LogInfo, "");
            log.Debug(() => $"Workflow_ShareDocument(): ");

            string returnValue = string.Empty;

            try
            {
                DocumentShareInfo documentShareInfo = new DocumentShareInfo
                {
                    ItemUri = itemUri,
                    SharedName = GetUniqueShareName(itemUri, shareName, makeShareNameUnique),
                    SharedUntil = shareForever ? DocumentShareInfo.SharedForever : shareUntil
                };
                if (userPermissions != null && userPermissions.Count > 0)
                {
                    documentShareInfo.UserPermissions = new Dictionary<UnifyUser, DocumentAllowedActions>();
                    foreach (var userPermission in userPermissions)
                    {
                        if (userPermission.Key > 0 && userPermission.Value != null)
                        {
                            documentShareInfo.UserPermissions.Add(new UnifyUser() { ID = userPermission.Key }, userPermission.Value);
                        }
                    }
                }
                if (groupPermissions != null && groupPermissions.Count > 0)
                {
                    documentShareInfo.GroupPermissions = new Dictionary<UnifyGroup, DocumentAllowedActions>();
                    foreach (var groupPermission in groupPermissions)
                    {
                        if (groupPermission.Key > 0 && groupPermission.Value != null)
                        {
                            documentShareInfo.GroupPermissions.Add(new UnifyGroup() { ID = groupPermission.Key }, groupPermission.Value);
                        }
                    }
                }

                // disableMailNotification is passed through unchanged, and ShareDocument's result
                // becomes the return value.
                returnValue = ShareDocument(documentShareInfo, disableMailNotification);
            }
            catch (Exception ex)
            {
                throw BuildFaultException(ex, "Error in Workflow_ShareDocument() " + itemUri.ToStringEx(), "");
            }

            log.MyInfo(ServerConfig.LogInfo, "");
            log.Debug(() => $"Workflow_ShareDocument(). Returning: ");

            return returnValue;
        }


        /// <summary>
        /// Removes the share on itemUri by calling ShareRemove and returns its boolean result.
        /// Exceptions become faults.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool Workflow_ShareRemove(string itemUri)
        {
            log.MyInfo(ServerConfig.LogInfo, "");
            log.Debug(() => $"Workflow_ShareRemove(): ");

            bool returnValue = false;

            try
            {
                returnValue = ShareRemove(itemUri);
            }
            catch (Exception ex)
            {
                throw BuildFaultException(ex, "Error in Workflow_ShareRemove() " + itemUri.ToStringEx(), "");
            }

            log.MyInfo(ServerConfig.LogInfo, "");
            log.Debug(() => $"Workflow_ShareRemove(). Returning: ");

            return returnValue;
        }

        /// <summary>
        /// Moves a document into another folder of the same structure. When the source and target
        /// element formats differ, it rewrites field values from nameValues first. Every check runs
        /// before DocumentMove is called, so a rejected request leaves the document where it was.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public string Workflow_MoveDocument(string sourceDocumentItemUri, string targetFolderItemUri, List<Nornenia.Unify.CommonItemURI.NameValueType> nameValues)
        {
            log.MyInfo(ServerConfig.LogInfo, "");
            log.Debug(() => $"Workflow_MoveDocument(): {nameof(sourceDocumentItemUri)}: {sourceDocumentItemUri}, {nameof(targetFolderItemUri)}: {targetFolderItemUri}, {nameof(nameValues)}: {nameValues.ToStringDebug()}");

            string returnValue = string.Empty;

            try
            {
                //work only for the same structure for now...
                ItemURI sourceItemUri = ParseItemUri(false, sourceDocumentItemUri, null, "").GetLinkedItemUri();
                // Both URIs are resolved through GetLinkedItemUri, so the checks below apply to
                // the linked items. The case-insensitive ShortItemUrl comparison rejects a source
                // and target that resolve to the same item.
                ItemURI targetItemUri = ParseItemUri(false, targetFolderItemUri, null, "").GetLinkedItemUri();
                if (sourceItemUri.ShortItemUrl.Equals(targetItemUri.ShortItemUrl, StringComparison.InvariantCultureIgnoreCase))
                {
                    throw inPointFault.CreateFault(inPointStatus.Error, $"Monikers are the same. Source {sourceItemUri.ShortItemUrl.ToStringEx()} target {targetItemUri.ShortItemUrl.ToStringEx()}.", "");
                }
                // Items in different hierarchies are refused outright.
                if (sourceItemUri.HierarchyID != targetItemUri.HierarchyID)
                {
                    throw inPointFault.CreateFault(inPointStatus.Error, $"Structures are not the same. Source {sourceItemUri.HierarchyID} target {targetItemUri.HierarchyID}.", "");
                }
                // The source must allow DELETE and the target CHANGE_IN. Both rights are checked
                // against the linked short URLs before any document data is loaded.
                if (!norneniaWcf.IsDocumentOperationAllowed(null, DocumentRights.DELETE, sourceItemUri.ShortUrl, new List<Nornenia.API.NameValue>()))
                {
                    throw inPointFault.CreateFault(inPointStatus.AccessDenied, $"Operation DELETE is not permitted on document {sourceItemUri.ShortUrl.ToStringEx()}.", "");
                }
                if (!norneniaWcf.IsDocumentOperationAllowed(null, DocumentRights.CHANGE_IN, targetItemUri.ShortUrl, new List<Nornenia.API.NameValue>()))
                {
                    throw inPointFault.CreateFault(inPointStatus.AccessDenied, $"Document {targetItemUri.ShortUrl.ToStringEx()} is not open for CHANGE_IN.", "");
                }

                // The document is loaded from the URI as passed in, not from the linked URI. A
                // null result ends the call with DocumentNotFound.
                HierarchyDocument sourceDocument = GetDocument(sourceDocumentItemUri, false);
                if (sourceDocument == null)
                {
                    throw inPointFault.CreateFault(inPointStatus.DocumentNotFound, "Document not found " + sourceDocumentItemUri.ToStringEx() + ".", "");
                }

                NorneniaUser currentUser = norneniaWcf.CurrentNorneniaUser;
                // Both format IDs are looked up within the current user's tenant. Only the target
                // format is loaded, because the field mapping and the name check below use it
                // alone.
                int sourceFormatId = elementFormatManager.GetElementFormatIdByItemUri(sourceItemUri.ShortItemUrl, currentUser.TenantId, SiteItems);
                int targetFormatId = elementFormatManager.GetElementFormatIdByItemUri(targetItemUri.ShortItemUrl, currentUser.TenantId, SiteItems);
                ElementFormat targetElementFormat = elementFormatManager.GetElementFormat(targetFormatId, currentUser.TenantId, false);

                // Field values are rewritten only when the formats differ; with the same format,
                // nameValues is ignored. Each name is matched case-insensitively against a
                // FieldLabel in the target format, and unmatched or empty names are logged and
                // skipped.
                if (sourceFormatId != targetFormatId)
                {
                    foreach (var nameValue in nameValues.ConvertNVType())
                    {
                        if (nameValue == null || string.IsNullOrEmpty(nameValue.Name))
                        {
                            log.Warn(() => $"Elementformat does not have all properties (is null or name is null or empty).");
                            continue;
                        }
                        DocumentFieldViewSettings field = targetElementFormat.DocumentFieldViewSettings.FirstOrDefault(df => string.Equals(df.FieldLabel, nameValue.Name, StringComparison.InvariantCultureIgnoreCase));
                        if (field != null)
                        {
                            object oldValue = sourceDocument[field.Field];
                            {
                                // The first test compares object references, and the second calls
                                // Equals so that equal values that are boxed separately are not
                                // rewritten. For example, an old boxed 5 against a new boxed 5
                                // passes the first test but fails Equals, so nothing is written. A
                                // null new value over a non-null old one is written as null.
                                if (oldValue != nameValue.Value)
                                {
                                    if ((oldValue == null && nameValue.Value != null) || (oldValue != null && !oldValue.Equals(nameValue.Value)))
                                    {
                                        sourceDocument[field.Field] = nameValue.Value;
                                    }
                                }
                            }
                        }
                        else
                        {
                            log.Warn(() => $"Elementformat does not have all properties (end of foreach).");
                        }
                    }
                }

                // This check reads only the target format, not nameValues, and runs even when the
                // formats match. Any format entry with Field <= 0 aborts the move.
                List<string> nonFieldNameValues = targetElementFormat.DocumentFieldViewSettings
                    .Where(m => m.Field <= 0)
                    .Select(m => m.FieldLabel)
                    .ToList();
                if (nonFieldNameValues.Count > 0)
                {
                    throw inPointFault.CreateFault(inPointStatus.Error, $"Not everything in elementformat is preset in nameValues: {nonFieldNameValues.ToStringEx()}.", "");
                }

                // The WebDav name is validated against the target folder. When a recommended name
                // comes back, the document is renamed to avoid a clash; a null result keeps the
                // current name.
                var nameUnique = ValidateNameForCreateCore(sourceDocument.WebDavName, targetItemUri.ShortItemUrl, targetElementFormat, true);
                if (nameUnique?.RecommendedName != null)
                {
                    sourceDocument.WebDavName = nameUnique.RecommendedName;
                }

                //general clear ItemStatusSystemStatusPending, ItemStatusSuspended, ItemStatusSystemStatusEditOnlineO14, ItemStatusSystemStatusEditOnlineO15
                sourceDocument.ItemStatus &= ~(ItemStatuses.ItemStatusSystemStatusPending | ItemStatuses.ItemStatusSuspended | ItemStatuses.ItemStatusSystemStatusEditOnlineO14 | ItemStatuses.ItemStatusSystemStatusEditOnlineO15);

                // The stored document is fetched in raw mode. ChangeNorneniaDocument then applies
                // the edited HierarchyDocument (fields, name and cleared status flags) before the
                // move, and DocumentMove's result is returned.
                NorneniaDocument norneniaDocument = norneniaWcf.DocumentRetrieve(sourceDocumentItemUri, string.Empty, true, new RetrieveOptions() { RawMode = true });
                NorneniaDocument newNorneniaDocument = norneniaDocument.ChangeNorneniaDocument(sourceDocument);
                returnValue = norneniaWcf.DocumentMove(sourceDocumentItemUri, targetFolderItemUri, newNorneniaDocument);
            }
            catch (Exception ex)
            {
                // The fault message names both the source and the target URI.
                throw BuildFaultException(ex, "Error in Workflow_MoveDocument() " + sourceDocumentItemUri.ToStringEx() + " to " + targetFolderItemUri.ToStringEx() + ".", "");
            }

            log.MyInfo(ServerConfig.LogInfo, "");
            log.Debug(() => $"Workflow_MoveDocument(). Returning: ");

            return returnValue;
        }
    }
}
