/*
 * Exposes WCF operations that read and write named attributes on repository items addressed by an
 * item URI string. The "...Type" operations normalize the URI through ItemUriUtil, convert between
 * NameValueType and NameValue with ConvertNVType, and delegate to the untyped Attribute_* methods.
 * Every operation reports failures as inPointFault faults: argument errors become WrongArguments,
 * and unexpected exceptions become UnexpectedError. Attribute_SetSpecific does the actual
 * single-field write. It validates the input, the site type, the user and the folder's element
 * format, then takes either a document path or a folder-element path depending on whether the URI
 * carries an Eid. The private helpers at the end fill in hierarchy, site and element-format ids,
 * treating zero as "not yet known".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using Nornenia.API;
using Nornenia.Security;
using Nornenia.Unify.CommonItemURI;
using Nornenia.Unify.Common;
using Nornenia.WCF;
using Convert = System.Convert;
using NameValue = Nornenia.Unify.CommonItemURI.NameValue; using DocumentRights = Nornenia.Security.DocumentRights;
using log4net;

namespace Nornenia.Unify.WCF
{
    public partial class UnifyWcf : IUnifyWcf, IUnifyFeed
    {
        /// <summary>
        /// Writes one attribute and returns false when the stored value already equals the new one,
        /// true after a successful repository write; every failure is thrown as a fault.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool Attribute_SetSpecific(string itemUri, NameValue nameValue)
        {
            log.Info(() => "Attribute_SetSpecific started! Input params | itemUri: " + itemUri + ", nameValue: " + nameValue.ToLogStr());
            ItemURI itemURI;
            string shortURL;
            HierarchySiteType hierarchySiteType;
            UserInfo userInfo;
            int parentPk;
            ElementFormat li;
            DocumentFieldViewSettings documentFieldViewSettings;
            HierarchyDocument hierarchyDocument;
            object currentValue;
            try
            {
                // ShortUrl from the normalized URI is the key for every permission check and
                // repository call below.
                itemURI = new ItemUriUtil(itemUri).OriginalItemURI(ItemURI.EmptyParameter);
                shortURL = itemURI.ShortUrl;

                // Only the name must be present because it is matched against FriendlyName; a null
                // Value passes this check and can be written as the new field value.
                if (nameValue == null || string.IsNullOrEmpty(nameValue.Name))
                    throw inPointFault.CreateFault(inPointStatus.NullArgument, "The 'nameValue' is NULL!", ItemURI.EmptyParameter);

                // Only IArchive and IDocDesk hierarchies are accepted, and the check runs before
                // any user or repository lookup.
                hierarchySiteType = norneniaWcf.GetSiteTypeById(itemURI.HierarchyID);
                if (hierarchySiteType != HierarchySiteType.IArchive && hierarchySiteType != HierarchySiteType.IDocDesk)
                    throw inPointFault.CreateFault(inPointStatus.HierarchyIdNotFound, "The 'hierarchyId' (" + hierarchySiteType +") is wrong!", ItemURI.EmptyParameter);

                userInfo = GetCurrentUserInfo();
                if (userInfo == null)
                    throw inPointFault.CreateFault(inPointStatus.AuthenticatedUserNul, "Attempting to retrieve authenticated user failed!", ItemURI.EmptyParameter);

                // The first primary key is read as the parent folder id; non-numeric text makes
                // Convert.ToInt32 throw FormatException, which the final catch turns into
                // UnexpectedError. The folder's element format defines which fields can be set.
                parentPk = Convert.ToInt32(itemURI.FirstPrimaryKeyAsString);
                li = GetElementFormatForFolder(itemURI.HierarchyID, parentPk);
                if (li == null)
                    throw inPointFault.CreateFault(inPointStatus.ElementFormatNull, "Attempting to retrieve ElementFormat failed! Hierarchy: " + hierarchySiteType + ", ParentPK: " + parentPk, ItemURI.EmptyParameter);

                // With an Eid the URI names a document inside the folder and this block always
                // returns or throws; without one, control falls through to the folder-element path
                // below.
                if (itemURI.HasEid)
                {
                    // Both rights are required, list first and then modify; either denial stops
                    // the call before anything is read or changed.
                    if (!norneniaWcf.IsDocumentOperationAllowed(null, DocumentRights.ListRecord, shortURL, null))
                        throw inPointFault.CreateFault(inPointStatus.PermissionDenied, "Operation ('LIST_RECORD') on Item ('" + shortURL + "') is denied!", ItemURI.EmptyParameter);

                    if (!norneniaWcf.IsDocumentOperationAllowed(null, DocumentRights.Modify, shortURL, new List<Nornenia.API.NameValue>()))
                        throw inPointFault.CreateFault(inPointStatus.PermissionDenied, "Operation ('MODIFY') on Item ('" + shortURL + "') is denied!", ItemURI.EmptyParameter);

                    // FriendlyName is compared with ordinal, case-sensitive ==, and the first
                    // matching setting wins if names repeat.
                    documentFieldViewSettings = li.DocumentFieldViewSettings.FirstOrDefault(x => x.FriendlyName == nameValue.Name);
                    if (documentFieldViewSettings == null)
                        throw inPointFault.CreateFault(inPointStatus.DocumentFieldViewSettingsNull, "Attempting to retrieve DocumentFieldViewSettings failed! Attribute: " + nameValue.Name, ItemURI.EmptyParameter); 

                    hierarchyDocument = GetDocumentInternal(shortURL, true, null, null);
                    if (hierarchyDocument == null)
                        throw inPointFault.CreateFault(inPointStatus.HierarchyDocumentNull, "Attempting to retrieve HierarchyDocument failed! ShortURL: " + shortURL, ItemURI.EmptyParameter);

                    // Reference equality covers both values being null; Equals covers boxed
                    // values, so int 5 against int 5 counts as unchanged, while int 5 against long
                    // 5 or string "5" does not and is written.
                    currentValue = hierarchyDocument[documentFieldViewSettings.Field];
                    if (currentValue == nameValue.Value || (currentValue != null && currentValue.Equals(nameValue.Value)))
                    {
                        log.Info("Attribute_SetSpecific stopped! The new attribute's value is the same as the current! Return false");
                        return false;
                    }

                    // The field and the audit stamp (local DateTime.Now plus the caller's id and
                    // display name) are changed in memory only; nothing is persisted until
                    // DocumentModify succeeds.
                    hierarchyDocument[documentFieldViewSettings.Field] = nameValue.Value;
                    hierarchyDocument.ModifiedDate = DateTime.Now;
                    hierarchyDocument.ModifiedId = userInfo.Id;
                    hierarchyDocument.ModifiedName = userInfo.DisplayName;

                    try
                    {
                        // A fresh raw-mode copy is retrieved, the edited HierarchyDocument is
                        // merged into it, and the merged copy is written back in raw mode, so the
                        // retrieve must precede the modify.
                        var norneniaDocument = norneniaWcf.DocumentRetrieve(shortURL, string.Empty, true,
                            new RetrieveOptions(){RawMode = true});
                        norneniaDocument.ChangeNorneniaDocument(hierarchyDocument);
                        norneniaWcf.DocumentModify(shortURL, norneniaDocument, new ArchiveOptions(){RawMode = true});

                        log.Info("Attribute_SetSpecific successfully executed!");
                        return true;
                    }
                    catch (System.Exception exception)
                    {
                        log.Exception(exception);
                        throw inPointFault.CreateFault(inPointStatus.RepositoryModifyDocumentFailed, exception.Message, ItemURI.EmptyParameter); 
                    }
                }

                // The folder-element path checks folder rights instead of document rights, again
                // list before modify.
                if (!norneniaWcf.IsItemOperationAllowed(null, FolderRights.ListFolder, shortURL, null))
                    throw inPointFault.CreateFault(inPointStatus.PermissionDenied, "Operation ('LIST_FOLDER') on ItemUri ('" + shortURL + "') is denied!", ItemURI.EmptyParameter);

                if (!norneniaWcf.IsItemOperationAllowed(null, FolderRights.Modify, shortURL, new List<Nornenia.API.NameValue>()))
                    throw inPointFault.CreateFault(inPointStatus.PermissionDenied, "Operation ('MODIFY') on server side ('" + shortURL + "') is denied!", ItemURI.EmptyParameter);

                // Field settings come from ElementFieldViewSettings of the same format; a miss
                // still reports the DocumentFieldViewSettingsNull status and message.
                ElementFieldViewSettings fieldViewSettings = li.ElementFieldViewSettings.FirstOrDefault(x => x.FriendlyName == nameValue.Name);
                if (fieldViewSettings == null)
                    throw inPointFault.CreateFault(inPointStatus.DocumentFieldViewSettingsNull, "Attempting to retrieve DocumentFieldViewSettings failed! Attribute: " + nameValue.Name, ItemURI.EmptyParameter);

                HierarchyElement hierarchyElement = GetHierarchyElement(shortURL);
                if (hierarchyElement == null)
                    throw inPointFault.CreateFault(inPointStatus.HierarchyElementNull, "Attempting to retrieve HierarchyElement failed! ShortURL: " + shortURL, ItemURI.EmptyParameter);

                currentValue = hierarchyElement[fieldViewSettings.Field];
                // Same unchanged-value test as the document path, returning false without touching
                // the repository.
                if (currentValue == nameValue.Value || (currentValue != null && currentValue.Equals(nameValue.Value)))
                {
                    log.Info("Attribute_SetSpecific stopped! The new attribute's value is the same as the current! Return false");
                    return false;
                }

                hierarchyElement[fieldViewSettings.Field] = nameValue.Value;
                hierarchyElement.ModifiedDate = DateTime.Now;
                hierarchyElement.ModifiedId = userInfo.Id;
                hierarchyElement.ModifiedName = userInfo.DisplayName;

                // The whole element is converted to a name/value list and sent, not only the
                // changed field.
                var ueNameValues = hierarchyElement.ToNameValueList();
                try
                {
                    norneniaWcf.RepositoryModifyItem(shortURL, ueNameValues);
                    log.Info("Attribute_SetSpecific successfully executed!");
                    return true;
                }
                catch (System.Exception exception)
                {
                    // Repository failures become RepositoryModifyItemFailed, keeping the original
                    // exception message.
                    log.Exception(exception);
                    throw inPointFault.CreateFault(inPointStatus.RepositoryModifyItemFailed, exception.Message, ItemURI.EmptyParameter); 
                }
            }
            catch (FaultException<inPointFault> fe)
            {
                log.Exception(fe);
                throw;
            }
            catch(System.Exception e)
            {
                log.Exception(e);
                throw inPointFault.CreateFault(inPointStatus.UnexpectedError, e.Message, ItemURI.EmptyParameter);
            }
        }

        /// <summary>
        /// Returns all attributes of the item converted to NameValueType.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public List<NameValueType> Attribute_GetAllType(string itemUri)
        {
            log.Info(() => "Attribute_GetAllType started! Input params | itemUri: " + itemUri);

            // Normalization runs before the try block, so an exception from ItemUriUtil leaves
            // this method without being mapped to a fault.
            itemUri = new ItemUriUtil(itemUri).OriginalItemUri(ItemURI.EmptyParameter);
            try
            {
                var list = Attribute_GetAll(itemUri).ConvertNVType();
                log.Info(() => "Attribute_GetAllType successfully executed! Result list: " + list.ToLogStr());
                return list;
            }
            catch(System.ArgumentException aex)
            {
                log.Exception(aex);
                throw inPointFault.CreateFault(inPointStatus.WrongArguments, aex.Message, ItemURI.EmptyParameter);
            }
            catch (FaultException<inPointFault>)
            {
                throw;
            }
            catch(System.Exception e)
            {
                log.Exception(e);
                throw inPointFault.CreateFault(inPointStatus.UnexpectedError, e.Message, ItemURI.EmptyParameter);
            }
        }

        /// <summary>
        /// Returns only the requested attributes, converted to NameValueType.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public List<NameValueType> Attribute_GetMultipleType(string itemUri, List<string> names)
        {
            // The lambda defers building the message, so names.ToLogStr() runs only if the log
            // call evaluates it.
            log.Info(() => "Attribute_GetMultipleType started! Input params | itemUri: " + itemUri + ", pnames: " + names.ToLogStr());

            itemUri = new ItemUriUtil(itemUri).OriginalItemUri(ItemURI.EmptyParameter);
            try
            {
                var list = Attribute_GetMultiple(itemUri, names).ConvertNVType();
                log.Info(() => "Attribute_GetMultipleType successfully executed! Result list: " + list.ToLogStr());
                return list;
            }
            catch(System.ArgumentException aex)
            {
                log.Exception(aex);
                throw inPointFault.CreateFault(inPointStatus.WrongArguments, aex.Message, ItemURI.EmptyParameter);
            }
            catch (FaultException<inPointFault>)
            {
                throw;
            }
            catch(System.Exception e)
            {
                log.Exception(e);
                throw inPointFault.CreateFault(inPointStatus.UnexpectedError, e.Message, ItemURI.EmptyParameter);
            }
        }

        /// <summary>
        /// Returns a single named attribute converted to NameValueType.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public NameValueType Attribute_GetSpecificType(string itemUri, string name)
        {
            log.Info(() => "Attribute_GetSpecificType started! Input params | itemUri: " + itemUri + ", name: " + name);

            itemUri = new ItemUriUtil(itemUri).OriginalItemUri(ItemURI.EmptyParameter);
            try
            {
                var nv = Attribute_GetSpecific(itemUri, name).ConvertNVType();
                log.Info(() => "Attribute_GetSpecificType successfully executed! Result: " + nv.ToLogStr());
                return nv;
            }
            catch (System.ArgumentException aex)
            {
                log.Exception(aex);
                throw inPointFault.CreateFault(inPointStatus.WrongArguments, aex.Message, ItemURI.EmptyParameter);
            }
            catch (FaultException<inPointFault>)
            {
                throw;
            }
            catch(System.Exception e)
            {
                log.Exception(e);
                throw inPointFault.CreateFault(inPointStatus.UnexpectedError, e.Message, ItemURI.EmptyParameter);
            }
        }

        /// <summary>
        /// Converts the incoming list to NameValue and writes it through Attribute_SetMultiple,
        /// returning its result.
        /// </summary>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool Attribute_SetMultipleType(string itemUri, List<NameValueType> nameValues)
        {
            log.Info(() => "Attribute_SetMultipleType started! Input params | itemUri: " + itemUri + ", nameValues: " + nameValues.ToLogStr());

            itemUri = new ItemUriUtil(itemUri).OriginalItemUri(ItemURI.EmptyParameter);
            try
            {
                // Conversion runs inside the try, so an ArgumentException thrown while converting
                // is reported as WrongArguments.
                var returnValue = Attribute_SetMultiple(itemUri, nameValues.ConvertNVType());
                log.Info(() => "Attribute_SetMultipleType successfully executed! Result: " + returnValue);
                return returnValue;
            }
            catch(System.ArgumentException aex)
            {
                log.Exception(aex);
                throw inPointFault.CreateFault(inPointStatus.WrongArguments, aex.Message, ItemURI.EmptyParameter);
            }
            catch (FaultException<inPointFault>)
            {
                throw;
            }
            catch(System.Exception e)
            {
                log.Exception(e);
                throw inPointFault.CreateFault(inPointStatus.UnexpectedError, e.Message, ItemURI.EmptyParameter);
            }
        }

        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public bool Attribute_SetSpecificType(string itemUri, NameValueType nameValue)
        {
            // Unlike the other wrappers, the URI is normalized before logging, so the log shows
            // the normalized form; Attribute_SetSpecific then normalizes it again with
            // OriginalItemURI.
            itemUri = new ItemUriUtil(itemUri).OriginalItemUri(ItemURI.EmptyParameter);
            log.Info(() => "Attribute_SetSpecificType started! Input params | itemUri: " + itemUri + ", nameValue: " + nameValue.ToLogStr());

            try
            {
                // The false "value unchanged" result of Attribute_SetSpecific is passed through as
                // is.
                var returnValue = Attribute_SetSpecific(itemUri, nameValue.ConvertNVType());
                log.Info(() => "Attribute_SetSpecificType successfully executed! Result: " + returnValue);
                return returnValue;
            }
            catch (System.ArgumentException aex)
            {
                log.Exception(aex);
                throw inPointFault.CreateFault(inPointStatus.WrongArguments, aex.Message, ItemURI.EmptyParameter);
            }
            catch (FaultException<inPointFault>)
            {
                throw;
            }
            catch (System.Exception e)
            {
                log.Exception(e);
                throw inPointFault.CreateFault(inPointStatus.UnexpectedError, e.Message, ItemURI.EmptyParameter);
            }
        }

        #region [Service methods]

        /// <summary>
        /// Treats zero as unresolved and fills only the ids that are still zero, leaving callers'
        /// non-zero values untouched. The URI is consulted only when it is non-empty and at least
        /// one id is zero. The hierarchy fallback below runs in every case, even for an empty URI.
        /// </summary>
        private void ResolveItemIds(
            string itemUri, ref int hyerarchyId, ref int siteId, ref int elementFormatId)
        {
            if (!string.IsNullOrEmpty(itemUri))
                if (siteId == 0 || elementFormatId == 0 || hyerarchyId == 0)
                {
                    if (elementFormatId == 0)
                        elementFormatId = elementFormatManager.GetElementFormatIdByItemUri(itemUri, norneniaWcf.CurrentNorneniaUser.TenantId, SiteItems);

                    if (siteId == 0)
                        siteId = itemUri.ToItemURIOrDefault().GetSiteIdOriginal();

                    if (hyerarchyId == 0)
                        hyerarchyId = itemUri.ToItemURIOrDefault().GetHierarchyIdOriginal();
            }
            ResolveHierarchyId(siteId, ref hyerarchyId);
        }

        /// <summary>
        /// Fills a zero hierarchyId from siteId. For example, siteId 5 yields the standard IArchive
        /// hierarchy id, and siteId -1 yields -1. Site 0 or any other negative value leaves it at
        /// 0, and a non-zero hierarchyId is never changed.
        /// </summary>
        private void ResolveHierarchyId(int siteId, ref int hierarchyId)
        {
            if (hierarchyId == 0)
            {
                if (siteId > 0)
                    hierarchyId = StandardHierarchyIds[HierarchySiteType.IArchive];
                else if (siteId == -1)
                    hierarchyId = -1;
            }
        }

        #endregion
    }
}
