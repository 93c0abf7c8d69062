/*
 * Part of the WCF service class that provisions a per-user personal folder, answers
 * site-administration questions, lists document checkouts, finds documents by a hash value and
 * checks client version compatibility. CheckMySite reads the configured SiteItems list, then
 * creates the folder and its access rights inside one database transaction held under configLock.
 * ListAdministrableSites and GetAdministrableItemUris pass the site entries of SiteItems to the
 * search engine module. GetDocumentLocks joins checkout records from the hierarchy module with
 * access-control checks and path resolution. GetRelatedDocuments builds a search query, normalizes
 * the resulting URIs and loads the documents through GetMultipleDocuments.
 */
using log4net;
using Nornenia.API;
using Nornenia.Common;
using Nornenia.DB; using static Nornenia.DB.DBAccess;
using Nornenia.Security; using DocumentRights = Nornenia.Security.DocumentRights;
using Nornenia.Unify.Common;
using Nornenia.WCF;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using workplace.AccessControlCommon;
using HierarchyModule;
using workplace.searchenginemodule;
using workplace.server.usermodule;
using Extensions = Nornenia.Unify.Common.Extensions;
using Search = Nornenia.Unify.Common.Search;

namespace Nornenia.Unify.WCF
{
    public partial class UnifyWcf : IUnifyWcf, IUnifyFeed
    {
        #region MySite
        /// <summary>
        /// Generates user specific personal site 
        /// </summary>
        /// <returns></returns>
        public string CheckMySite()
        {
            UserInfo user = null;
            log.Info(Messages.StringResources.GetString(38268));

            // The caller's identity decides both the folder owner and the tenant whose admin group
            // receives rights below.
            user = norneniaWcf.WhoAmIEx();

            log.Debug(() => Messages.StringResources.GetString(38291) + Extensions.ToStringEx(user));

            // The personal entry with Upload scope is where the new folder is created, and its URI
            // is what the method returns, whether or not a folder was created.
            string siteUri = SiteItems.FirstOrDefault(i => Nornenia.API.ItemType.Personal == i.ItemType &&
                Nornenia.API.Scope.Upload == i.Scope).ItemUri;

            log.Debug(() => Messages.StringResources.GetString(38268) + Extensions.ToStringEx(siteUri));

            //find used mysite
            SiteItem personalSite = SiteItems.First(i => Nornenia.API.ItemType.Personal == i.ItemType &&
                Nornenia.API.Scope.MySite == i.Scope);

            // Connection and transaction are disposed at the end of the using blocks. Commit
            // happens only on the branch that creates the folder, so the check-only path commits
            // nothing.
            using (NorneniaDBConnection conn = configuration.DbConnection)
            using (var tran = conn.BeginTransaction())
            if (!dataAccess.HasUserMySite(personalSite.HierarchyId, conn, tran, user.Id))
            {
                // Double-checked: the outer test avoids taking configLock when the folder already
                // exists. The inner test, repeated under the lock, stops two concurrent calls in
                // this process from both creating a folder for the same user.
                lock (configLock)
                    if (!dataAccess.HasUserMySite(personalSite.HierarchyId, conn, tran, user.Id))
                    {
                        log.Debug(Messages.StringResources.GetString(38291));
                        // ParentId 0 and FormatId 0 are passed as they stand. The folder's WebDAV
                        // name is built from the user's display and login names and limited to 250
                        // characters by CreateValidFolderName.
                        HierarchyElement element = new HierarchyElement
                        {
                            CreationDate = DateTime.Now,
                            ModifiedDate = DateTime.Now,
                            CreatorId = user.Id,
                            ModifiedId = user.Id,
                            ElementType = ElementType.folder,
                            ImportName = user.DisplayName,
                            WebDavName = PathHelper.CreateValidFolderName(
                                string.Format(Messages.StringResources.GetString(38346), user.DisplayName, user.Name), 250),
                            ParentId = 0,
                            FormatId = 0
                        };

                        log.Debug(() => Messages.StringResources.GetString(38291) + Extensions.ToPrettyStringEx(element));

                        // Creation must come before RepositorySetSecurityEx because the rights are
                        // applied to the URI returned here. It runs on the same connection and
                        // transaction, so a later failure before Commit leaves nothing committed.
                        var newItemUri = norneniaWcf.RepositoryCreateItemEx(siteUri, element.ToNameValueList(), conn, tran, 0, false);

                        log.Debug(() => Messages.StringResources.GetString(38365) + Extensions.ToPrettyStringEx(newItemUri));

                        // The same folder and document right sets are given to both the tenant
                        // admin group and the user. Both AssignedRights entries reference these
                        // same HashSet instances.
                        HashSet<FolderRights> folderRights = new HashSet<FolderRights>();
                        folderRights.Add(FolderRights.Create);
                        folderRights.Add(FolderRights.Delete);
                        folderRights.Add(FolderRights.ManagePermissions);
                        folderRights.Add(FolderRights.ModifyChildProperty);
                        folderRights.Add(FolderRights.ModifyProperty);//Rename
                        folderRights.Add(FolderRights.Move);
                        folderRights.Add(FolderRights.Read);
                        folderRights.Add(FolderRights.WriteDocument);
                        folderRights.Add(FolderRights.ReadCheckOutInfo);
                        folderRights.Add(FolderRights.CreateFolders);
                        folderRights.Add(FolderRights.CheckInOut);
                        var folderRightsList = folderRights;

                        HashSet<DocumentRights> documentRights = new HashSet<DocumentRights>();
                        documentRights.Add(DocumentRights.CreateNewMetaData);
                        documentRights.Add(DocumentRights.CreateNewVersion);
                        documentRights.Add(DocumentRights.Delete);
                        documentRights.Add(DocumentRights.DeleteVersion);
                        documentRights.Add(DocumentRights.ManagePermissions);
                        documentRights.Add(DocumentRights.Move);
                        documentRights.Add(DocumentRights.ModifyDocumentsInfo);
                        documentRights.Add(DocumentRights.Read);
                        documentRights.Add(DocumentRights.ReadDocumentsInfo);
                        documentRights.Add(DocumentRights.ReadMetaData);
                        documentRights.Add(DocumentRights.ReadVersion);
                        documentRights.Add(DocumentRights.Write);
                        documentRights.Add(DocumentRights.WriteVersion);
                        documentRights.Add(DocumentRights.Review);
                        documentRights.Add(DocumentRights.Audit);
                        documentRights.Add(DocumentRights.Export);
                        // These three values have no named member here and are added by number.
                        documentRights.Add((DocumentRights)65536);
                        documentRights.Add((DocumentRights)131072);
                        documentRights.Add((DocumentRights)262144);

                        var documentRightsList = documentRights;

                        // The admin group is looked up by name per tenant, within the open
                        // transaction, so its ID matches the database state used for the folder.
                        string adminGroupName = PrincipalInfo.TenantAdminGroupName(user.TenantId);
                        var adminUserGroup = (UserGroup)UserModule.instance().manager().GetGroupInfo(null, null, adminGroupName, conn, tran);
                        int adminGroupId = adminUserGroup.ID;

                        List<AssignedRights> setRights = new List<AssignedRights>();

                        // UserId 0 together with a GroupId makes this entry a grant to the admin
                        // group. The second entry names the user with defaultGroupId.
                        var assignedRights = new AssignedRights
                        {
                            UserId = 0,
                            GroupId = adminGroupId,
                            FolderRights = folderRightsList,
                            DocumentRights = documentRightsList,
                        };

                        setRights.Add(assignedRights);

                        assignedRights = new AssignedRights
                        {
                            UserId = user.Id,
                            GroupId = defaultGroupId,
                            FolderRights = folderRightsList,
                            DocumentRights = documentRightsList,
                        };
                        setRights.Add(assignedRights);

                        log.Debug(Messages.StringResources.GetString(38365));

                        // The folder gets the two entries built above: the tenant admin group and
                        // the owning user.
                        norneniaWcf.RepositorySetSecurityEx(newItemUri, setRights, true, conn, tran, false);

                        tran.Commit();
                    }
            }
            log.Debug(() => Messages.StringResources.GetString(38268) + Extensions.ToPrettyStringEx(siteUri));

            return siteUri;
        }

        /// <summary>
        /// The true argument makes any compiled call to this method a compile error, so it is
        /// reachable only by the service contract or reflection.
        /// </summary>
        [Obsolete("Will be removed after 2020.4!", true)]
        public bool IsSiteAdmin(string itemUri)
        {
            try
            {
                log.Info(() => Messages.StringResources.GetString(38268) + itemUri.ToStringEx());

                ItemURI itemUriObject = ParseItemUri(false, itemUri, null, Messages.StringResources.GetString(38398));

                // A URI with no hierarchy level is rejected with INVALID_ARGUMENT, which the catch
                // block below wraps into a fault.
                if (itemUriObject.GetLevelCount() < 1)
                {
                    throw new inPointException(inPointStatus.INVALID_ARGUMENT, Messages.StringResources.GetString(38421) +
                        itemUri + Messages.StringResources.GetString(38448));
                }

                //to be able to decide user authentication we just need the root level of hierarchytree
                if (itemUriObject.GetLevelCount() > 1)
                {
                    //crete new itemuri with 1 level count in hierarchy tree
                    itemUriObject = new ItemURI(itemUriObject.HierarchyID, new ItemURI.HierarchyTree(itemUriObject.Hierarchy.Levels.Take(1).ToList()));
                }

                var user = norneniaWcf.CurrentNorneniaUser;

                //then call permission manager
                bool isSite = permissionManager.IsSiteOwner(user, itemUriObject);

                log.Debug(() => Messages.StringResources.GetString(38268) + isSite.ToStringEx());

                return isSite;
            }
            catch (Exception ex)
            {
                var fault = BuildFaultException(ex, Messages.StringResources.GetString(38503) + itemUri.ToStringEx() + Messages.StringResources.GetString(38616), Messages.StringResources.GetString(38398));
                throw fault;
            }
        }

        public List<string> ListAdministrableSites()
        {
            try
            {
                log.Info(() => Messages.StringResources.GetString(38571));
                var user = norneniaWcf.CurrentNorneniaUser;

                // Each administrable ItemURI is wrapped in a Site and returned as that site's
                // ItemUri string, keeping the order given by the search engine.
                var uris = GetAdministrableItemUris(user).Select(p => new Site(p).ItemUri).ToList();
 
                log.Debug(() => Messages.StringResources.GetString(38583) + uris.ToPrettyStringEx());

                return uris;
            }
            catch (Exception ex)
            {
                var fault = BuildFaultException(ex, Messages.StringResources.GetString(38621), Messages.StringResources.GetString(38714));
                throw fault;
            }
        }

        private List<ItemURI> GetAdministrableItemUris(NorneniaUser user)
        {
            using (new NorneniaStopWatch(stopWatchLog, Messages.StringResources.GetString(38759), user, user.Id.Value))
            {
                // Only entries of ItemType Site are candidates. Personal entries are excluded
                // before the search engine decides which ones the user may administer.
                var allSites = SiteItems.Where(p => p.ItemType == Nornenia.API.ItemType.Site).ToList();
                return workplace.searchenginemodule.SearchEngineModule.GetServices().ListAdministrableSites(user, allSites);
            }
        }

        /// <summary>
        /// Builds one Lock entry per readable URI of each checked-out element, so a document
        /// reachable through several URIs appears several times.
        /// </summary>
        private DocumentLockInfos GetDocumentLocks(bool filterItemsByRights, NorneniaUser user, int? page = null, List<ItemURI> filter = null)
        {

            using (new NorneniaStopWatch(stopWatchLog, Messages.StringResources.GetString(38975), user, page))
            {
                // Passing a filter switches on a stricter rule: a lock is then kept only if the
                // caller holds the checkout or the URI is in the filter. With a null filter, every
                // readable URI is kept.
                var canReadDocument = filter != null;
                Func<ItemURI, bool> adminCheck = p => filter.Contains(p);

                HierarchyModule.Services hmServices = HierarchyModule.HierarchyModule.GetServices();
                workplace.searchenginemodule.Services searchService = workplace.searchenginemodule.SearchEngineModule.GetServices();

                int tenantId = user.TenantId;
                // The page is passed through to DocumentListLocks, which also reports isFullList
                // through its out parameter.
                var checkouts = hmServices.DocumentListLocks(user, stopWatchLog, tenantId, page, out bool isFullList);

                var locks = new List<DocumentLockInfos.Lock>();
                foreach (var item in checkouts)
                {
                    // An element ID can map to several hierarchy URIs. The repository is returned
                    // so it can be named in the warning when none are found.
                    var uris = hmServices.GetAllUrisForEID(item.lockInfo.eid, out HierarchyCommon.Repository repository, false);

                    if (uris.Count == 0)
                    {
                        // Document repositories are reported with their description table, and
                        // other repositories with their full table. The null-conditional operators
                        // keep the warning from throwing when no repository was returned.
                        string table = (repository?.repositoryObjectType == HierarchyCommon.RepositoryObjectType.Document) ? repository?.fullDescTableName : repository?.fullTableName;

                        string s = string.Format(Messages.StringResources.GetString(39046), item.lockInfo.eid, repository?.repositoryName, repository?.ID, table);
                        log.Warn(s);
                    }

                    // When filterItemsByRights is set, the URIs pass through EnumerateUris first.
                    // Otherwise the raw list is iterated.
                    foreach (var uri in filterItemsByRights
                             ? EnumerateUris(uris).ToList()
                             : uris)
                    {
                        // Read permission is checked for each URI separately, so one checkout can
                        // be partly visible.
                        var mayView = workplace.AccessControlModule.SecurityManager.TryAuthorizeDocument(user, DocumentAcl.Read, uri, null);

                        if (mayView)
                        {
                            var mayApply = true;
                            if(canReadDocument)
                                mayApply = item.lockInfo.checkoutUserId == user.Id.Value || adminCheck(uri);

                            if (mayApply)
                            {
                                // The resolved path loses its first character. A null path yields
                                // a null breadcrumb instead of an exception.
                                string breadcrumb = searchService.ResolveUriToPath(norneniaWcf.CurrentNorneniaUser, uri, true)?.Substring(1);

                                locks.Add(new DocumentLockInfos.Lock
                                {
                                    WebDavName = item.webDavName,
                                    LockTimestamp = item.lockInfo.checkoutDate,
                                    LockUserId = item.lockInfo.checkoutUserId,
                                    LockMachine = item.checkoutMachine,
                                    ItemUri = (string)uri,
                                    Breadcrumb = breadcrumb

                                });
                            }
                        }
                    }

                }

                // ResultClipped carries the isFullList flag exactly as DocumentListLocks returned
                // it.
                return new DocumentLockInfos { ResultClipped = isFullList, Locks = locks.ToArray() };
            }
        }
        #endregion

        /// <summary>
        /// Provides required metadata-related items for (basically) notification purposes.
        /// </summary>
        public List<HierarchyDocument> GetRelatedDocuments(string hash)
        {
            Extensions.Info(log, () => Messages.StringResources.GetString(39240) + hash.ToStringEx());
            // Starting with an empty list means the final log line always has a list to print,
            // whether or not the search ran.
            List<HierarchyDocument> docs = new List<HierarchyDocument>();

            using (new NorneniaStopWatch(stopWatchLog, Messages.StringResources.GetString(39252), hash))
            {
                try
                {
                    Search.SearchQuery query = new Search.SearchQuery();

                    // Both parameters are Must with exact match, so a row has to match the hash
                    // and the document item type.
                    query.AddSearchParam(new Search.SearchParam
                    {
                        NodeType = Search.SearchNodeType.Property,
                        CommonName = Messages.StringResources.GetString(39299),
                        Occurance = Search.SearchOccurance.Must,
                        Operator = Search.SearchOperator.Exactmatch,
                        ValType = Search.ValueType.@string,
                        Values = hash
                    });

                    query.AddSearchParam(new Search.SearchParam
                    {
                        NodeType = Search.SearchNodeType.Property,
                        CommonName = Messages.StringResources.GetString(39320),
                        Occurance = Search.SearchOccurance.Must,
                        Operator = Search.SearchOperator.Exactmatch,
                        ValType = Search.ValueType.@string,
                        Values = Search.ItemType.document.ToString()
                    });

                    // Only the first page of at most 50 non-deleted hits is requested, so more
                    // than 50 matching documents are cut off at 50.
                    query.Page = 0;
                    query.PageSize = 50;
                    query.DelStatus = Search.DeletedStatus.NonDeleted;

                    // The search context supplies the user ID, groups and tenant, so the search
                    // engine applies the caller's own rights to the results.
                    var user = CreateSearchContext(query);
                    var searcher = GetSearcher(user.TenantId);

                    List<string> uris;
                    using (new NorneniaStopWatch(stopWatchLog, Messages.StringResources.GetString(39337), query.Scope, query.PageSize, query.Page))
                    {
                        var normalizer = new ItemUriNormalizer();

                        // One result column is requested. Each row's first value is cast to string
                        // and normalized before the documents are loaded.
                        var result = searcher.SearchFreeText(user.UserId, user.Groups, null, query, new List<string> { Messages.StringResources.GetString(39390) });

                        uris = new List<string>(result?.Count ?? 0);

                        foreach (var row in result)
                        {
                            uris.Add(normalizer.NormalizeItemUriString((string)row[0].Value));
                        }
                    }

                    // Documents are loaded in one call from the normalized URI list. The false
                    // flag is passed as it stands.
                    docs = GetMultipleDocuments(uris, false);
                }
                catch (FaultException<inPointFault> fe)
                {
                    var message = Messages.StringResources.GetString(39405) + hash + Messages.StringResources.GetString(39470) + fe.Message;
                    log.Error(message, fe);
                    throw fe;
                }
                catch (Exception ex)
                {
                    var message = Messages.StringResources.GetString(39405) + hash + Messages.StringResources.GetString(39470) + ex.Message;
                    log.Error(message, ex);
                    throw inPointFault.CreateFault(inPointStatus.UNKNOWN_ERROR, message, Messages.StringResources.GetString(39477));
                }
            }
            Extensions.Info(log, () => Messages.StringResources.GetString(39405) + hash.ToStringEx() + Messages.StringResources.GetString(39473) + docs.ToPrettyStringEx());
            return docs;
        }

        /// <summary>
        /// Returns the authenticated Windows account name of the current WCF caller, or one of two
        /// fixed resource strings.
        /// </summary>
        private string GetCallerName()
        {
            try
            {
                // ServiceSecurityContext.Current is null outside a secured call. The exception
                // that follows is swallowed, and the last resource string is returned instead of
                // the unauthenticated one.
                if (ServiceSecurityContext.Current.WindowsIdentity.IsAuthenticated)
                    return ServiceSecurityContext.Current.WindowsIdentity.Name;
                return Messages.StringResources.GetString(39516);
            }
            catch (Exception) { }

            return Messages.StringResources.GetString(39539);
        }

        public bool ServiceVersionCheck(ServiceVersion clientVersion, out ServiceVersion serverVersion)
        {

            // serverVersion is always set to the current version, even when the client is
            // incompatible, so the caller can report what the server expects.
            var version = ServiceVersion.CurrentVersion;
            serverVersion = version;

            var isCompatible = ServiceVersion.IsClientCompatibleToCurrent(clientVersion);

            if (!isCompatible)
            {
                // An incompatible client is only logged as a warning with its version and the
                // server's major.minor version. The call still returns normally, with false.
                Extensions.Warn(log, () => Messages.StringResources.GetString(39597) + $"{clientVersion}'. {Messages.StringResources.GetString(11)}" +
                                                 $" ({version.MajorVersion}.{version.MinorVersion}). {Messages.StringResources.GetString(39704)}");
            }

            return isCompatible;
        }
    }
}
