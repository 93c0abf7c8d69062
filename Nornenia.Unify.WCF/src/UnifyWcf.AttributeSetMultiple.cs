/*
 * Updates several attributes at once on one item in a document or history hierarchy and reports
 * whether anything was saved. The method checks the input list, the hierarchy type, the current
 * user and the element format first. It then takes one of two paths, depending on whether the URI
 * has an Eid: the document path or the folder-item path. Each path checks write and then read
 * rights, loads the current object, copies in only the values that differ, stamps who modified it
 * and when, and saves it through norneniaWcf. Any failure reaches the caller as a
 * FaultException<inPointFault>.
 */
#region

using Nornenia.API;
using Nornenia.Security;
using Nornenia.Unify.Common;
using Nornenia.WCF;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel; using DocumentRights = Nornenia.Security.DocumentRights;

#endregion

namespace Nornenia.Unify.WCF
{
    public partial class UnifyWcf : IUnifyWcf, IUnifyFeed
    {
        #region Methods

        #region IUnifyWcf methods

        /// <summary>
        /// With ImpersonationOption.Allowed, the operation runs under the caller's identity only
        /// when the service host is set to impersonate for all operations.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool Attribute_SetMultiple(string itemUri, List<CommonItemURI.NameValue> nameValues)
        {
            log.Info(() => $"Attribute_SetMultiple (itemUri={itemUri.ToStringEx()} nameValues={nameValues.ToStringEx()})");

            try
            {
                // The resolved ShortUrl is used by both branches for every permission check, load
                // and save.
                var originalUri = new ItemUriUtil(itemUri).OriginalItemURI();
                var documentUri = originalUri.ShortUrl;

                // validate NameValue count
                if (nameValues == null || nameValues.Count == 0)
                {
                    // A null or empty list is rejected before any lookup. Null entries inside a
                    // non-empty list are not rejected here; the loops below skip them.
                    throw inPointFault.CreateFault(inPointStatus.IncorrectObjectAttributes,
                        $"The attribute {nameof(nameValues)} of type {nameof(List<CommonItemURI.NameValue>)} must have at least one element. (not null, count>0)");
                }

                var hierarchySiteType = Extensions.GetSiteTypeById(norneniaWcf, originalUri.HierarchyID);

                // Only document and history hierarchies are accepted. Any other site type ends the
                // call with BadItemURI.
                if (hierarchySiteType != HierarchySiteType.DocumentHierarchy
                    && hierarchySiteType != HierarchySiteType.HistoryHierarchy)
                {
                    throw inPointFault.CreateFault(inPointStatus.BadItemURI,
                        $"Invalid ItemUri. HierarchySiteType isn't allowed ({hierarchySiteType.ToStringEx()}).");
                }

                var userInfo = GetCurrentUserInfo();
                if (userInfo == null)
                {
                    throw inPointFault.CreateFault(inPointStatus.UserNotExist,
                        "GetCurrentUser return is NULL (method return)");
                }

                // Convert.ToInt32 turns a null key into 0 and throws FormatException on
                // non-numeric text. That exception reaches the outer catch and becomes
                // GeneralError.
                var objectId = Convert.ToInt32(originalUri.FirstPrimaryKeyAsString);

                // The format limits which names can be written. Documents are matched against
                // DocumentFieldViewSettings and folder items against ElementFieldViewSettings.
                var elementFormat = GetElementFormatForFolder(originalUri.HierarchyID, objectId);
                if (elementFormat == null)
                {
                    throw inPointFault.CreateFault(inPointStatus.IncorrectElementFormat,
                        $"No dynamic fields defined in configuration file (HierarchyType={hierarchySiteType.ToStringEx()}, format={objectId})");
                }

                // A URI with an Eid is handled as a document. Without one, it is treated as a
                // folder item and saved through RepositoryModifyItem.
                if (originalUri.HasEid)
                {
                    // Write permission is checked before read permission. Both must pass before
                    // the document is loaded.
                    if (!norneniaWcf.IsDocumentOperationAllowed(null, DocumentRights.DR_WRITE, documentUri, null))
                    {
                        throw inPointFault.CreateFault(inPointStatus.AccessDenied,
                            $"Document write permission required. (permission DR_WRITE) (doc {documentUri.ToStringEx()})");
                    }

                    if (!norneniaWcf.IsDocumentOperationAllowed(null, DocumentRights.DR_READ, documentUri, new List<Nornenia.API.NameValue>()))
                    {
                        throw inPointFault.CreateFault(inPointStatus.AccessDenied,
                            $"Document read permission required. (permission DR_READ) (doc {documentUri.ToStringEx()})");
                    }

                    var hierarchyDocument = GetDocumentInternal(documentUri, true, null, null);
                    if (hierarchyDocument == null)
                    {
                        throw inPointFault.CreateFault(inPointStatus.DocumentNotExist,
                            $"The document doesn't exist in hierarchy (doc {documentUri.ToStringEx()})");
                    }

                    // anyChange decides whether anything is saved at all, so an unchanged request
                    // causes no write and no new modification stamp.
                    var anyChange = false;
                    foreach (var nameValue in nameValues)
                    {
                        // Invalid entries are skipped with a warning rather than failing the call.
                        // A list that holds only such entries ends in the false return below.
                        if (nameValue == null || string.IsNullOrEmpty(nameValue.Name))
                        {
                            log.Warn(() => $"The item {nameof(nameValue)} is null or 'Name' is empty (skiped).");
                            continue;
                        }

                        // Names are matched by exact, case-sensitive string equality against
                        // ShortName. The first match supplies the underlying Field that is
                        // written.
                        var documentField = elementFormat.DocumentFieldViewSettings
                            .FirstOrDefault(p => p.ShortName == nameValue.Name);
                        if (documentField == null)
                        {
                            log.Warn(() => $"The configuration doesn't contain the property (document) {nameValue.Name.ToStringEx()} of the element format {elementFormat.ToStringEx()} (skiped, doc {documentUri.ToStringEx()}).");
                            continue;
                        }

                        var currentValue = hierarchyDocument[documentField.Field];
                        // The first test drops pairs that are the same reference or both null.
                        // Equals then drops equal values held in different objects, such as two
                        // boxed 5s. Null to "x" and "x" to null both count as changes. If a name
                        // appears twice, the later value is compared with the one just written, so
                        // the last entry wins.
                        if (currentValue != nameValue.Value
                            && (currentValue == null || !currentValue.Equals(nameValue.Value)))
                        {
                            hierarchyDocument[documentField.Field] = nameValue.Value;
                            anyChange = true;
                        }
                    }

                    // Returning false here means nothing was saved.
                    if (!anyChange)
                    {
                        log.Info(@"No difference between the new and current values. (method return)");
                        return false;
                    }

                    // The stamps use local time and are set only after at least one field changed.
                    hierarchyDocument.ModifiedDate = DateTime.Now;
                    hierarchyDocument.ModifiedId = userInfo.Id;
                    hierarchyDocument.ModifiedName = userInfo.DisplayName;
                    try
                    {
                        // The stored document is fetched in raw mode, and the changed hierarchy
                        // values are merged into it. Modifying that fetched instance is what
                        // persists the new attributes.
                        var norneniaDocument = norneniaWcf.DocumentRetrieve(documentUri, string.Empty, true, new RetrieveOptions { RawMode = true });
                        var documentToSave = norneniaDocument.ChangeNorneniaDocument(hierarchyDocument);
                        norneniaWcf.DocumentModify(documentUri, norneniaDocument, new ArchiveOptions { RawMode = true });
                        log.Info(@"Document attribute(s) updated correctly. (method return)");
                        return true;
                    }
                    catch (UnauthorizedAccessException ex)
                    {
                        log.Exception(ex);
                        throw inPointFault.CreateFault(inPointStatus.AccessDenied, ex.Message);
                    }
                    catch (Exception ex)
                    {
                        log.Exception(ex);
                        throw inPointFault.CreateFault(inPointStatus.DocumentModifyError, ex.Message);
                    }
                }
                else
                {
                    // The folder branch mirrors the document branch, using folder rights: write is
                    // checked first, then read.
                    if (!norneniaWcf.IsItemOperationAllowed(null, FolderRights.FR_WRITE, documentUri, null))
                    {
                        throw inPointFault.CreateFault(inPointStatus.AccessDenied,
                            $"Folder write permission required. (permission FR_WRITE) (item {documentUri.ToStringEx()})");
                    }

                    if (!norneniaWcf.IsItemOperationAllowed(null, FolderRights.FR_READ, documentUri, new List<Nornenia.API.NameValue>()))
                    {
                        throw inPointFault.CreateFault(inPointStatus.AccessDenied,
                            $"Folder read permission required. (permission FR_READ) (item {documentUri.ToStringEx()})");
                    }

                    // A missing element is reported as FolderNotExist.
                    var hierarchyElement = GetHierarchyElement(documentUri);
                    if (hierarchyElement == null)
                    {
                        throw inPointFault.CreateFault(inPointStatus.FolderNotExist,
                            $"The document doesn't exist in hierarchy (doc {documentUri.ToStringEx()})");
                    }

                    var anyChange = false;
                    foreach (var nameValue in nameValues)
                    {
                        if (nameValue == null || string.IsNullOrEmpty(nameValue.Name))
                        {
                            log.Warn(() => $"The item {nameof(nameValue)} is null or 'Name' is empty (skiped).");
                            continue;
                        }

                        // Only names configured for items in this format are applied. Other names
                        // are logged and ignored.
                        var elementField = elementFormat.ElementFieldViewSettings
                            .FirstOrDefault(p => p.ShortName == nameValue.Name);
                        if (elementField == null)
                        {
                            log.Warn(() => $"The configuration doesn't contain the property (item) {nameValue.Name.ToStringEx()} of the element format {elementFormat.ToStringEx()} (skiped, item {documentUri.ToStringEx()})");
                            continue;
                        }

                        var currentValue = hierarchyElement[elementField.Field];
                        // The comparison works the same way as in the document branch, so equal
                        // values leave anyChange unset.
                        if (currentValue != nameValue.Value
                            && (currentValue == null || !currentValue.Equals(nameValue.Value)))
                        {
                            hierarchyElement[elementField.Field] = nameValue.Value;
                            anyChange = true;
                        }
                    }

                    if (!anyChange)
                    {
                        log.Info(@"No difference between the new and current values. (method return)");
                        return false;
                    }

                    // These stamps are set before the conversion below, so they are part of the
                    // saved list.
                    hierarchyElement.ModifiedDate = DateTime.Now;
                    hierarchyElement.ModifiedId = userInfo.Id;
                    hierarchyElement.ModifiedName = userInfo.DisplayName;
                    // The whole element, not just the changed fields, is flattened into name/value
                    // pairs and passed to RepositoryModifyItem.
                    var list = hierarchyElement.ToNameValueList();
                    try
                    {
                        norneniaWcf.RepositoryModifyItem(documentUri, list);
                        log.Info(@"Item folder attribute(s) updated correctly. (method return)");
                        return true;
                    }
                    catch (UnauthorizedAccessException ex)
                    {
                        log.Exception(ex);
                        throw inPointFault.CreateFault(inPointStatus.AccessDenied, ex.Message);
                    }
                    catch (Exception ex)
                    {
                        log.Exception(ex);
                        throw inPointFault.CreateFault(inPointStatus.FolderModifyError, ex.Message);
                    }
                }
            }
            catch (FaultException<inPointFault> ex)
            {
                // Faults created above are logged again and rethrown unchanged, so their specific
                // status codes reach the client.
                log.Exception(ex);
                throw;
            }
            catch (Exception ex)
            {
                // Anything that is not already a fault, such as a conversion or lookup exception,
                // is reported as GeneralError with the original message.
                log.Exception(ex);
                throw inPointFault.CreateFault(inPointStatus.GeneralError, ex.Message);
            }
        }
        #endregion

        #endregion
    }
}
