/*
 * Builds the start-up bundle for a client session and reads item attributes for the WCF service,
 * as part of the partial UnifyWcf class. Bundle_InitProvider gathers site items, user identity,
 * the root and tenant-admin flags and both kinds of settings, and adds favorites, mail fields and
 * search forms unless slim is set. The three attribute reads share one path: parse the item URI,
 * require an Archive or Work site, load the folder's element format from the hierarchy ID and
 * first primary key, check read rights, then load either the document (when the URI has an EID) or
 * the hierarchy element and map the format's field settings to common names. Faults raised along
 * the way pass through with their status, while any other exception is logged and rethrown as an
 * UnknownError fault.
 */
#region Using


using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Linq;
using Nornenia.Unify.Common;
using Nornenia.API;
using Nornenia.Security; using DocumentRights = Nornenia.Security.DocumentRights;
using Messages;
using Exception = System.Exception;
using NameValue = Nornenia.Unify.CommonItemURI.NameValue;

#endregion

namespace Nornenia.Unify.WCF
{
    #region UnifyWcf

    public partial class UnifyWcf : IUnifyWcf, IUnifyFeed
    {
        #region Initialize
        /// <summary>
        /// Builds the start-up bundle in one call; on any failure it logs and rethrows, so a caller
        /// gets either the complete result or an exception, never a partly filled object.
        /// </summary>
        public InitProviderResult Bundle_InitProvider(bool slim = false)
        {

            log.MyInfo($"{nameof(UnifyWcf)}: Bundle_InitProvider(slim:{slim})...", "Nornenia.Unify.WCF");
            InitProviderResult Result = new InitProviderResult();

            try
            {
                // Site items come from this instance's property and are set in both slim and full
                // mode.
                Result.SiteItems = this.SiteItems;

                // The user data is taken from WhoAmIEx and CurrentNorneniaUser. The tenant-admin
                // check and the client settings both use this CurrentNorneniaUser instance.
                Nornenia.API.UserInfo userInfo = norneniaWcf.WhoAmIEx();
                Nornenia.API.NorneniaUser norneniaUser = norneniaWcf.CurrentNorneniaUser;

                // Only TenantId is set on the user beyond the three constructor values; no other
                // UserInfo field is carried into Result.User.
                Result.User = new Nornenia.Unify.Common.UnifyUser(userInfo.Id, userInfo.Name, userInfo.DisplayName) { TenantId = userInfo.TenantId };
                Result.IsRoot = norneniaWcf.IsRoot();
                Result.IsTenantAdmin = norneniaWcf.IsTenantAdmin(norneniaUser);
                Result.ServerSettings = ServerContext.GetServerSettings(NorneniaWcfService);
                Result.ClientSettings = ServerContext.GetClientSettings(norneniaUser);
               
                // CheckMySite runs in both slim and full mode, before the optional parts, so it is
                // called on every init request.
                var mySiteResult = CheckMySite();

                // Only the full path fills these three properties; in slim mode they keep whatever
                // default InitProviderResult gives them.
                if (!slim)
                {
                    Result.FavoriteItemUris = GetFavoriteItemUris();
                    Result.MailFields = elementFormatManager.GetLocalizedMailFieldSettings();
                    Result.SearchForms = ListSearchFormInfos();
                }

                log.MyInfo($"{nameof(UnifyWcf)}: Bundle_InitProvider(slim:{slim}) done.", "Nornenia.Unify.WCF");

                // Passing a lambda lets the logger decide whether to build the message, including
                // the call to Result.ToString().
                log.Debug(() => $"{nameof(UnifyWcf)}: Bundle_InitProvider({slim}) executed with {Result?.ToString() ?? string.Empty}");

            }
            catch(Exception ex)
            {
                log.Exception(ex, $"{nameof(UnifyWcf)}: Bundle_InitProvider(slim:{slim}) execution failed.");
                // A bare throw keeps the original exception type and stack trace; unlike the
                // attribute methods, nothing is converted into an inPointFault here.
                throw;
            }

            // Reached only when every step above succeeded.
            return Result;
        }


        #endregion

        #region Attributes


        /// <summary>
        /// Gets all attributes of an item.
        /// </summary>
        /// <param name="itemUri"></param>
        /// <returns></returns>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public List<NameValue> Attribute_GetAll(string itemUri)
        {
            log.Info(() => $"{nameof(UnifyWcf)}: Attribute_GetAll({itemUri}) BEGIN");

            try
            {
                // ItemUriUtil parses the incoming string, and OriginalItemURI yields the URI whose
                // ShortUrl is used for every rights check and lookup below, while HierarchyID and
                // the first primary key choose the site and format.
                var itemUriUtil = new ItemUriUtil(itemUri);

                var itemURI = itemUriUtil.OriginalItemURI("Nornenia.Unify.WCF");
                var shortItemURI = itemURI.ShortUrl;
                var site = Extensions.GetSiteTypeById(norneniaWcf, itemURI.HierarchyID);

                // Every site type other than Archive or Work fails here with the
                // ArchiveUriNoExistingArchiveSite status, whatever that site type is.
                if (site != HierarchySiteType.Archive && site != HierarchySiteType.Work) // only available on Archive or Work
                    throw inPointFault.CreateFault(inPointStatus.ArchiveUriNoExistingArchiveSite, $"Attribute_Get failed because the site {site.ToStringEx()} is not supported in this operation", "Nornenia.Unify.WCF");

                // Convert.ToInt32 throws FormatException for non-numeric text and
                // OverflowException beyond the Int32 range; both reach the general catch and
                // become an UnknownError fault.
                var firstPrimaryKey = Convert.ToInt32(itemURI.FirstPrimaryKeyAsString);

                // The format lookup needs both the hierarchy and the folder key, and it runs
                // before any rights check, so a folder without a format yields
                // HierarchyFormatNotFoundByFolderId even for a caller without read access.
                var folderFormat = GetElementFormatForFolder(itemURI.HierarchyID, firstPrimaryKey);

                if (folderFormat == null)
                    throw inPointFault.CreateFault(inPointStatus.HierarchyFormatNotFoundByFolderId, $"Attribute_Get failed because the format of the site {site.ToStringEx()} with foldepersistnceid {firstPrimaryKey} was not found", "Nornenia.Unify.WCF");

                var result = new List<NameValue>();

                // HasEid decides the branch: with an EID the URI names a document, checked with
                // DocumentRights.Read and mapped through the document field settings; without one
                // it names a hierarchy element, checked with FolderRights.Read and mapped through
                // the element field settings. Both denial paths use the NoAccessToDocument status.
                if (itemURI.HasEid) // item uri is a document
                {
                    if (!norneniaWcf.IsDocumentOperationAllowed(null, DocumentRights.Read, shortItemURI, null))
                        throw inPointFault.CreateFault(inPointStatus.NoAccessToDocument, $"Attribute_Get failed because there is no read access on item with ituri {shortItemURI.ToStringEx()}", "Nornenia.Unify.WCF");

                    // Loaded only after the rights check passes, so a denied caller never triggers
                    // the fetch; a null document becomes a NoDocumentFound fault.
                    var doc = GetDocumentInternal(shortItemURI, true, null, null);

                    if (doc == null)
                        throw inPointFault.CreateFault(inPointStatus.NoDocumentFound, $"Attribute_Get failed no item with ituri {shortItemURI.ToStringEx()}", "Nornenia.Unify.WCF");

                    // Output order follows DocumentFieldViewSettings, and each entry is keyed by
                    // the setting's CommonName, not the raw field. Null values are skipped, so
                    // five settings with two null values give three entries, and an item with no
                    // set values gives an empty list rather than a fault.
                    foreach (var documentFieldViewSetting in folderFormat.DocumentFieldViewSettings)
                    {
                        var value = doc[documentFieldViewSetting.Field];
                        if (value != null)
                            result.Add(new NameValue(documentFieldViewSetting.CommonName, value));
                    }
                }
                else // item uri is an element with no document
                {
                    if (!norneniaWcf.IsItemOperationAllowed(null, FolderRights.Read, shortItemURI, null))
                        throw inPointFault.CreateFault(inPointStatus.NoAccessToDocument, $"Attribute_Get failed because there is no read access on item with ituri {shortItemURI.ToStringEx()}", "Nornenia.Unify.WCF");

                    var element = GetHierarchyElement(shortItemURI);

                    if (element == null)
                        throw inPointFault.CreateFault(inPointStatus.NoElementFound, $"Attribute_Get failed no item with ituri {shortItemURI.ToStringEx()}", "Nornenia.Unify.WCF");

                    // Same mapping as the document branch, but over the element's field settings;
                    // null values are again left out.
                    foreach (var fieldViewSetting in folderFormat.ElementFieldViewSettings)
                    {
                        var value = element[fieldViewSetting.Field];
                        if (value != null)
                            result.Add(new NameValue(fieldViewSetting.CommonName, value));
                    }
                }

                log.Info(() => $"{nameof(UnifyWcf)}.{nameof(Attribute_GetAll)}({itemUri}): returned {result}");
                return result;
            }
            catch (FaultException<inPointFault> ex)
            {
                // Faults created in the try block are rethrown untouched so their own status
                // reaches the client; this catch must stay before the general one, which would
                // otherwise rewrap them as UnknownError.
                log.Exception(ex, "");
                throw;
            }
            catch (Exception ex)
            {
                log.Exception(ex, "");
                // Any other exception is reduced to its message inside an UnknownError fault; its
                // type and stack trace remain only in the log.
                throw inPointFault.CreateFault(inPointStatus.UnknownError, ex.Message, "Nornenia.Unify.WCF");
            }
        }


        /// <summary>
        /// Gets all attributes of an item containing only requested attributes in names list.
        /// If the requested attribute is not configured in folder format, a warning will be logged
        /// and the attribute will not be returned. No exception is thrown.
        /// </summary>
        /// <param name="itemUri">It should contain the HierarchyID</param>
        /// <param name="names">List of attributes to return</param>
        /// <returns>The requested attributes</returns>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public List<NameValue> Attribute_GetMultiple(string itemUri, List<string> names)
        {
            log.Info(() => $"{nameof(UnifyWcf)}: Attribute_GetMultiple({itemUri}, {names}) BEGIN");

            // A null or empty names list means all attributes: the call goes to Attribute_GetAll
            // outside this method's try block, so that method's own handling produces the same
            // fault mapping.
            if (names == null || names.Count == 0)
            {
                return Attribute_GetAll(itemUri);
            }

            try
            {
                // The steps from here through the rights check match Attribute_GetAll, with the
                // same faults in the same order.
                var itemUriUtil = new ItemUriUtil(itemUri);

                var itemURI = itemUriUtil.OriginalItemURI("Nornenia.Unify.WCF");
                var shortItemURI = itemURI.ShortUrl;
                var site = Extensions.GetSiteTypeById(norneniaWcf, itemURI.HierarchyID);

                if (site != HierarchySiteType.Archive && site != HierarchySiteType.Work) // only available on Archive or Work
                    throw inPointFault.CreateFault(inPointStatus.ArchiveUriNoExistingArchiveSite, $"Attribute_Get failed because the site {site.ToStringEx()} is not supported in this operation", "Nornenia.Unify.WCF");

                var firstPrimaryKey = Convert.ToInt32(itemURI.FirstPrimaryKeyAsString);

                var folderFormat = GetElementFormatForFolder(itemURI.HierarchyID, firstPrimaryKey);

                if (folderFormat == null)
                    throw inPointFault.CreateFault(inPointStatus.HierarchyFormatNotFoundByFolderId, $"Attribute_Get failed because the format of the site {site.ToStringEx()} with foldepersistnceid {firstPrimaryKey} was not found", "Nornenia.Unify.WCF");

                var result = new List<NameValue>();

                if (itemURI.HasEid) // item uri is a document
                {
                    if (!norneniaWcf.IsDocumentOperationAllowed(null, DocumentRights.Read, shortItemURI, null))
                        throw inPointFault.CreateFault(inPointStatus.NoAccessToDocument, $"Attribute_Get failed because there is no read access on item with ituri {shortItemURI.ToStringEx()}", "Nornenia.Unify.WCF");

                    var doc = GetDocumentInternal(shortItemURI, true, null, null);
                    if (doc == null)
                        throw inPointFault.CreateFault(inPointStatus.NoDocumentFound, $"Attribute_Get failed no item with ituri {shortItemURI.ToStringEx()}", "Nornenia.Unify.WCF");

                    // Results follow the order of names, not the order of the format.
                    foreach (var name in names)
                    {
                        // Names are compared case-sensitively with == against CommonName, and
                        // FirstOrDefault takes the first matching setting. A repeated name gives
                        // repeated entries: names Title, Foo, Title, with Foo unconfigured and
                        // Title set, give two Title entries and one warning for Foo.
                        var documentFieldViewSetting = folderFormat.DocumentFieldViewSettings.FirstOrDefault(fvs => fvs.CommonName == name);

                        if (documentFieldViewSetting != null)
                        {
                            var value = doc[documentFieldViewSetting.Field];
                            // A configured name whose value is null is dropped without a warning,
                            // unlike an unknown name.
                            if (value != null)
                                result.Add(new NameValue(documentFieldViewSetting.CommonName, value));
                        }
                        else
                        {
                            // Unknown names are only logged and the call still succeeds, which can
                            // give an empty list if no name matched.
                            log.Warn($"Attribute_Get: {name.ToStringEx()} is not present in DocumentFieldViewSettings of ElementFormat {folderFormat.ToStringEx()} in Item {shortItemURI.ToStringEx()}. No value will be returned for this name.");
                        }
                    }
                }
                else // item uri is an element with no document
                {
                    if (!norneniaWcf.IsItemOperationAllowed(null, FolderRights.Read, shortItemURI, null))
                        throw inPointFault.CreateFault(inPointStatus.NoAccessToDocument, $"Attribute_Get failed because there is no read access on item with ituri {shortItemURI.ToStringEx()}", "Nornenia.Unify.WCF");

                    var element = GetHierarchyElement(shortItemURI);

                    if (element == null)
                        throw inPointFault.CreateFault(inPointStatus.NoElementFound, $"Attribute_Get failed no item with ituri {shortItemURI.ToStringEx()}", "Nornenia.Unify.WCF");

                    // Same name-driven loop for elements, matched against
                    // ElementFieldViewSettings.
                    foreach (var name in names)
                    {
                        var elementFieldViewSetting = folderFormat.ElementFieldViewSettings.FirstOrDefault(fvs => fvs.CommonName == name);

                        if (elementFieldViewSetting != null)
                        {
                            var value = element[elementFieldViewSetting.Field];
                            if (value != null)
                                result.Add(new NameValue(elementFieldViewSetting.CommonName, value));
                        }
                        else
                        {
                            log.Warn($"Attribute_Get: {name.ToStringEx()} is not present in ElementFieldViewSettings of ElementFormat {folderFormat.ToStringEx()} in Item {shortItemURI.ToStringEx()}. No value will be returned for this name.");
                        }
                    }
                }

                log.Info(() => $"{nameof(UnifyWcf)}.{nameof(Attribute_GetMultiple)}({itemUri}, {names}): returned {result}");

                return result;
            }
            catch (FaultException<inPointFault> ex)
            {
                log.Exception(ex, "");
                throw;
            }
            catch (Exception ex)
            {
                log.Exception(ex, "");
                throw inPointFault.CreateFault(inPointStatus.UnknownError, ex.Message, "Nornenia.Unify.WCF");
            }
        }


        /// <summary>
        /// Gets a specific attribute of an item.
        /// </summary>
        /// <param name="itemUri">The uri of the item to get the attribute for, you can also use a short uri.</param>
        /// <param name="name"></param>
        /// <returns></returns>
        [OperationBehavior(Impersonation = ImpersonationOption.Allowed)]
        public NameValue Attribute_GetSpecific(string itemUri, string name)
        {
            log.Info(() => $"{nameof(UnifyWcf)}: Attribute_GetSpecific({itemUri}, {name}) BEGIN");

            try
            {
                var itemUriUtil = new ItemUriUtil(itemUri);

                var itemURI = itemUriUtil.OriginalItemURI("Nornenia.Unify.WCF");
                var shortItemURI = itemURI.ShortUrl;

                // The name check comes after the URI is parsed, so a malformed URI is reported
                // before an empty name.
                if (String.IsNullOrEmpty(name))
                    throw inPointFault.CreateFault(inPointStatus.NameIsEmpty, "Attribute_GetSpecific failed because name is null or empty", "Nornenia.Unify.WCF");

                var site = Extensions.GetSiteTypeById(norneniaWcf, itemURI.HierarchyID);

                if (site != HierarchySiteType.Archive && site != HierarchySiteType.Work) // only available on Archive or Work
                    throw inPointFault.CreateFault(inPointStatus.ArchiveUriNoExistingArchiveSite, $"Attribute_Get failed because the site {site.ToStringEx()} is not supported in this operation", "Nornenia.Unify.WCF");

                var firstPrimaryKey = Convert.ToInt32(itemURI.FirstPrimaryKeyAsString);

                var folderFormat = GetElementFormatForFolder(itemURI.HierarchyID, firstPrimaryKey);

                if (folderFormat == null)
                    throw inPointFault.CreateFault(inPointStatus.HierarchyFormatNotFoundByFolderId, $"Attribute_Get failed because the format of the site {site.ToStringEx()} with foldepersistnceid {firstPrimaryKey} was not found", "Nornenia.Unify.WCF");

                // Stays null only on paths that throw, because each successful branch assigns it.
                NameValue result = null;

                if (itemURI.HasEid) // item uri is a document
                {
                    if (!norneniaWcf.IsDocumentOperationAllowed(null, DocumentRights.Read, shortItemURI, null))
                        throw inPointFault.CreateFault(inPointStatus.NoAccessToDocument, $"Attribute_Get failed because there is no read access on item with ituri {shortItemURI.ToStringEx()}", "Nornenia.Unify.WCF");

                    // The setting lookup comes before loading the document, so an unknown name
                    // fails with UnknownIdentifier without fetching the item; the rights check
                    // still runs first.
                    var documentFieldViewSetting = folderFormat.DocumentFieldViewSettings.FirstOrDefault(fvs => fvs.CommonName == name);

                    if (documentFieldViewSetting == null)
                        throw inPointFault.CreateFault(inPointStatus.UnknownIdentifier, $"Unknown identifier {name.ToStringEx()}", "Nornenia.Unify.WCF");

                    var doc = GetDocumentInternal(shortItemURI, true, null, null);

                    if (doc == null)
                        throw inPointFault.CreateFault(inPointStatus.NoDocumentFound, $"Attribute_Get failed no item with ituri {shortItemURI.ToStringEx()}", "Nornenia.Unify.WCF");

                    // Unlike the list methods, a null field value is not filtered out: the result
                    // is then a NameValue carrying null.
                    result = new NameValue(documentFieldViewSetting.CommonName, doc[documentFieldViewSetting.Field]);
                }
                else // item uri is an element with no document
                {
                    if (!norneniaWcf.IsItemOperationAllowed(null, FolderRights.Read, shortItemURI, null))
                        throw inPointFault.CreateFault(inPointStatus.NoAccessToDocument, $"Attribute_Get failed because there is no read access on item with ituri {shortItemURI.ToStringEx()}", "Nornenia.Unify.WCF");

                    // The element path keeps the same order: rights, then setting, then loading
                    // the element.
                    var elementFieldViewSetting = folderFormat.ElementFieldViewSettings.FirstOrDefault(fvs => fvs.CommonName == name);

                    if (elementFieldViewSetting == null)
                        throw inPointFault.CreateFault(inPointStatus.UnknownIdentifier, $"Unknown identifier {name.ToStringEx()}", "Nornenia.Unify.WCF");

                    var element = GetHierarchyElement(shortItemURI);

                    if (element == null)
                        throw inPointFault.CreateFault(inPointStatus.NoElementFound, $"Attribute_Get failed no item with ituri {shortItemURI.ToStringEx()}", "Nornenia.Unify.WCF");

                    result = new NameValue(elementFieldViewSetting.CommonName, element[elementFieldViewSetting.Field]);
                }

                log.Info(() => $"{nameof(UnifyWcf)}.{nameof(Attribute_GetSpecific)}({itemUri}) returned {result}");

                return result;
            }
            catch (FaultException<inPointFault> ex)
            {
                log.Exception(ex, "");
                throw;
            }
            catch (Exception ex)
            {
                log.Exception(ex, "");
                // Same fault mapping as the other attribute methods: anything that is not already
                // an inPointFault becomes UnknownError with the exception's message.
                throw inPointFault.CreateFault(inPointStatus.UnknownError, ex.Message, "Nornenia.Unify.WCF");
            }
        }
        #endregion
    }

    #endregion

}
