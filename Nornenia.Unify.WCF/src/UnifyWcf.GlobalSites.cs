/*
 * Handles layout deletion by format or by calling user, and the create, modify and read operations
 * for global sites that live under the archive site item. Each write opens a connection from
 * configuration and a transaction, passes both to dataAccess or to the norneniaWcf repository
 * methods, and commits at the end. Site membership is stored as an ACL of full-control entries on
 * the site item. Archive options are stored in the shared UnifyUserData settings, which are saved
 * as public data and followed by a configuration refresh and a category resolver invalidation.
 * GlobalSite_Modify reads the current state through GlobalSite_Get, and both rely on
 * EnumerateAssignedRights to hide direct user entries already covered by a listed group.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography;
using System.ServiceModel;
using System.ServiceModel.Activation;

using log4net;

using Messages;

using Newtonsoft.Json;

using Nornenia.API;
using Nornenia.API.Result;
using Nornenia.Archive;
using Nornenia.Common;
using Nornenia.DB; using static Nornenia.DB.DBAccess;
using Nornenia.Security;
using Nornenia.Unify.Common;
using Constants = Messages.Constants;
using Nornenia.Unify.CommonItemURI;
using Nornenia.Utils;
using Nornenia.WCF;

using WPCommon;

using workplace.AccessControlCommon;
using workplace.server.usermodule;
using System.ServiceModel.Web; using DocumentRights = Nornenia.Security.DocumentRights;

namespace Nornenia.Unify.WCF
{
    public partial class UnifyWcf : IUnifyWcf, IUnifyFeed
    {
        /// <summary>
        /// Removes every layout stored for formatId in one transaction. If the delete throws,
        /// Commit is never reached and the transaction is disposed without being committed.
        /// </summary>
        public void Layout_DeleteAllFormatId(int formatId)
        {
            log.MyInfo(
                "Just connecting... Hello!",
                nameof(Layout_DeleteAllFormatId)
            );

            log.Debug(() =>
                $"--> {nameof(Layout_DeleteAllFormatId)}({formatId})"
            );

            using (NorneniaDBConnection connection = configuration.DbConnection)
            {
                using (IDbTransaction transaction = connection.BeginTransaction())
                {
                    dataAccess.Layout_DeleteAllFormatId(
                        connection,
                        transaction,
                        formatId
                    );

                    transaction.Commit();
                }
            }

            log.MyInfo(
                "Goodbye!",
                nameof(Layout_DeleteAllFormatId)
            );
        }
        /// <summary>
        /// Removes the layouts of the calling user only, scoped by both the caller's tenant id and
        /// user id, so no id from the request decides whose rows are deleted.
        /// </summary>
        public void Layout_DeleteAllUser()
        {
            log.MyInfo(
                "Just connecting... Hello!",
                nameof(Layout_DeleteAllUser)
            );

            NorneniaUser currentNorneniaUser = norneniaWcf.CurrentNorneniaUser;

            using (NorneniaDBConnection connection = configuration.DbConnection)
            {
                using (IDbTransaction transaction = connection.BeginTransaction())
                {
                    dataAccess.Layout_DeleteAllUser(
                        connection,
                        transaction,
                        currentNorneniaUser.TenantId,
                        currentNorneniaUser.Id.Value
                    );

                    transaction.Commit();
                }
            }

            log.MyInfo(
                "Goodbye!",
                nameof(Layout_DeleteAllUser)
            );
        }

        #region Global sites management

        public string GlobalSite_Create(GlobalSite newSite)
        {
            log.MyInfo(
                "Just connecting... Hello!",
                nameof(GlobalSite_Create)
            );

            log.Debug(() =>
                $"--> {nameof(GlobalSite_Create)}(" +
                    $"newSite.Name=\"{newSite.Name}\"" +
                $")"
            );

            NorneniaUser currentUser = norneniaWcf.CurrentNorneniaUser;

            // A tenant admin passes at once, and the root check runs only for non-admins. Any
            // other caller gets NotAuthorizedException before anything is read or written.
            if (!workplace.server.usermodule.Manager.IsTenantAdmin(currentUser))
            {
                if (!norneniaWcf.IsRoot(currentUser))
                {
                    throw new NotAuthorizedException(
                        "Only tenant admin or NorneNia root can create global site"
                    );
                }
            }

            // Creator and modifier are both the caller. The element is only flattened by
            // ToNameValueList to serve as the property list of the new repository item.
            HierarchyElement h = new HierarchyElement
            {
                CreationDate = DateTime.Now,
                ModifiedDate = DateTime.Now,
                CreatorId = currentUser.Id.Value,
                ModifiedId = currentUser.Id.Value,
                WebDavName = newSite.Name,

                // Global site specific
                FormatId = 0,
                ParentId = 0,
                SiteId = 0,
                ElementType = ElementType.Site,
            };

            // The new site is created as a child of the archive site item. First throws
            // InvalidOperationException if no entry in SiteItems has the ARCHIVE WebDavName.
            SiteItem archiveSite = SiteItems.First(i => i.WebDavName.Equals(Constants.ARCHIVE));

            UserGroup everyone =
                (UserGroup)UserModule
                .instance()
                .manager()
                .GetGroupInfo(Constants.EVERYONE);

            UserGroup tenantAdmins =
                (UserGroup)UserModule
                .instance()
                .manager()
                .GetGroupInfo(PrincipalInfo.TenantAdminGroupName(currentUser.TenantId));

            // One set instance of each kind is shared by every ACL entry built below. Each entry
            // therefore grants Maximum folder and document rights.
            var fullControlFolderRights = new HashSet<FolderRights> { FolderRights.Maximum };
            var fullControlDocumentRights = new HashSet<DocumentRights> { DocumentRights.Maximum };

            // UserId 0 marks a group entry and GroupId 0 marks a user entry, the same split
            // GlobalSite_Get uses when reading the ACL back. Everyone and the caller's tenant
            // admin group are always granted access.
            var workplaceAcl = new List<AssignedRights>
            {
                new AssignedRights
                {
                    UserId = 0,
                    GroupId = everyone.ID,
                    FolderRights = fullControlFolderRights,
                    DocumentRights = fullControlDocumentRights
                },
                new AssignedRights
                {
                    UserId = 0,
                    GroupId = tenantAdmins.ID,
                    FolderRights = fullControlFolderRights,
                    DocumentRights = fullControlDocumentRights
                },
            };

            if (newSite.Groups != null)
            {
                foreach (UnifyGroup group in newSite.Groups)
                {
                    // Everyone and tenant admins are skipped because they are already in the base
                    // ACL. Other group ids are added as given, so Groups {everyone, 7, 7} yields
                    // entries for everyone, admins, 7 and 7.
                    if (group.ID == everyone.ID)
                    {
                        continue;
                    }

                    if (group.ID == tenantAdmins.ID)
                    {
                        continue;
                    }

                    workplaceAcl.Add(
                        new AssignedRights
                        {
                            UserId = 0,
                            GroupId = group.ID,
                            FolderRights = fullControlFolderRights,
                            DocumentRights = fullControlDocumentRights
                        }
                    );
                }
            }

            // Users are added without any check against groups or earlier entries. GlobalSite_Get
            // later hides a user whose membership is covered by a listed group.
            if (newSite.Users != null)
            {
                foreach (UnifyUser user in newSite.Users)
                {
                    workplaceAcl.Add(
                        new AssignedRights
                        {
                            UserId = user.ID,
                            GroupId = 0,
                            FolderRights = fullControlFolderRights,
                            DocumentRights = fullControlDocumentRights
                        }
                    );
                }
            }

            string siteItemUri;

            using (NorneniaDBConnection connection = configuration.DbConnection)
            {
                using (IDbTransaction transaction = connection.BeginTransaction())
                {
                    // Creating the item and setting its ACL share one transaction, so the new URI
                    // is returned only when both calls succeed and the commit runs.
                    siteItemUri =
                        norneniaWcf
                        .RepositoryCreateItemEx(
                            archiveSite.ItemUri,
                            h.ToNameValueList(),
                            connection,
                            transaction
                        );

                    norneniaWcf.RepositorySetSecurityEx(
                        siteItemUri,
                        workplaceAcl,
                        false,
                        connection,
                        transaction
                    );

                    transaction.Commit();
                }
            }

            // Options are handled after the commit, outside the transaction. A site created
            // without options leaves the settings untouched.
            if (newSite.Options != null)
            {
                UnifyUserData settings = ServerContext.SettingsGet(NorneniaWcfService);

                // The options are keyed by the new site's ItemURI inside the server settings,
                // which is the key that ArchiveOptionsFindForUrl and GlobalSite_Get look up.
                settings.ServerSettings.ArchiveOptionSet(new ItemURI(siteItemUri), newSite.Options);

                // The whole UnifyUserData object is saved as the caller's public data under the
                // type's full name. After that, the server context reloads its configuration and
                // the search manager's category resolver is invalidated.
                norneniaWcf.UserSetPublicData(typeof(UnifyUserData).FullName, settings.ToByteArray());

                ServerContext.ManagementRefreshConfiguration();

                searchManager.InvalidateCategoryResolver();
            }

            log.MyInfo(
                "Goodbye!",
                nameof(GlobalSite_Create)
            );

            log.Debug(() =>
                $"<-- {nameof(GlobalSite_Create)}() => {siteItemUri}"
            );

            return siteItemUri;
        }

        public void GlobalSite_Modify(GlobalSite modifySite)
        {
            log.MyInfo(
                "Just connecting... Hello!",
                nameof(GlobalSite_Modify)
            );

            log.Debug(() =>
                $"--> {nameof(GlobalSite_Modify)}(" +
                    $"modifySite.ItemUri=\"{modifySite.ItemUri}\"" +
                    $"modifySite.Name=\"{modifySite.Name}\"" +
                $")"
            );

            NorneniaUser currentUser = norneniaWcf.CurrentNorneniaUser;

            if (!workplace.server.usermodule.Manager.IsTenantAdmin(currentUser))
            {
                if (!norneniaWcf.IsRoot(currentUser))
                {
                    throw new NotAuthorizedException(
                        "Only tenant admin or NorneNia root can modify global site"
                    );
                }
            }

            // The current state is read through GlobalSite_Get before the transaction opens. That
            // call throws if the item is missing or its ACL is empty.
            GlobalSite current = GlobalSite_Get(modifySite.ItemUri);

            using (NorneniaDBConnection connection = configuration.DbConnection)
            {
                using (IDbTransaction transaction = connection.BeginTransaction())
                {
                    // The item is renamed only when the name differs. GetHierarchyElement reloads
                    // the stored element, so only WebDavName and ModifiedId change in the list
                    // written back.
                    if (!string.Equals(current.Name, modifySite.Name))
                    {
                        HierarchyElement modify =
                            GetHierarchyElement(modifySite.ItemUri);

                        modify.WebDavName                      = modifySite.Name;
                        modify.ModifiedId                      = currentUser.Id.Value;

                        norneniaWcf.RepositoryModifyItemEx(
                            modify.ItemUri,
                            modify.ToNameValueList(),
                            connection,
                            transaction
                        );
                    }

                    // The ACL is rewritten only when OrderedEquals reports a difference. The
                    // current lists come from GlobalSite_Get, which leaves Users or Groups null
                    // when the ACL has no entries of that kind.
                    if (!current.Users.OrderedEquals(modifySite.Users) ||
                        !current.Groups.OrderedEquals(modifySite.Groups))
                    {
                        // This is the transactional read of the ACL, so the rewrite below starts
                        // from the state seen inside this transaction.
                        AclInfo sourceAcl =
                            norneniaWcf.RepositoryGetSecurityEx(
                                modifySite.ItemUri,
                                connection,
                                transaction
                            );

                        if (sourceAcl == null || sourceAcl.Rights == null || sourceAcl.Rights.Count < 1)
                        {
                            throw new Exception("Workplace acl found is empty!");
                        }

                        // Every entry that GlobalSite_Get would report is removed. This includes
                        // everyone, tenant admins and all group entries, so only direct user
                        // entries hidden by group membership survive. ToArray runs the whole
                        // enumeration before the first removal.
                        EnumerateAssignedRights(sourceAcl.Rights)
                            .ToArray()
                            .Foreach(r => sourceAcl.Rights.Remove(r));

                        var fullControlFolderRights = new HashSet<FolderRights> { FolderRights.Maximum };
                        var fullControlDocumentRights = new HashSet<DocumentRights> { DocumentRights.Maximum };

                        // If Groups is null, no group entries are re-added. Everyone and tenant
                        // admins stay only when modifySite.Groups lists them, as GlobalSite_Get's
                        // result does.
                        if (modifySite.Groups != null)
                        {
                            foreach (UnifyGroup group in modifySite.Groups)
                            {
                                AssignedRights sourceAssignedRights = new AssignedRights
                                {
                                    UserId = 0,
                                    GroupId = group.ID,
                                    FolderRights = fullControlFolderRights,
                                    DocumentRights = fullControlDocumentRights,
                                };

                                // The removal first drops any entry for the same group id, so a
                                // group id listed twice in modifySite.Groups ends up as a single
                                // entry.
                                sourceAcl.Rights
                                    .Where(r => r.UserId    == 0           &&
                                                r.GroupId   == group.ID)
                                    .ToArray()
                                    .Foreach(r => sourceAcl.Rights.Remove(r));

                                sourceAcl.Rights.Add(sourceAssignedRights);
                            }
                        }

                        if (modifySite.Users != null)
                        {
                            foreach (UnifyUser user in modifySite.Users)
                            {
                                AssignedRights sourceAssignedRights = new AssignedRights
                                {
                                    UserId = user.ID,
                                    GroupId = 0,
                                    FolderRights = fullControlFolderRights,
                                    DocumentRights = fullControlDocumentRights,
                                };

                                // The removal first drops a surviving hidden entry for the same
                                // user, so re-adding a user replaces the old entry instead of
                                // duplicating it.
                                sourceAcl.Rights
                                    .Where(r => r.UserId == user.ID && r.GroupId == 0)
                                    .ToArray()
                                    .Foreach(r => sourceAcl.Rights.Remove(r));

                                sourceAcl.Rights.Add(sourceAssignedRights);
                            }
                        }

                        // Hidden user entries that were not re-added stay in the list written
                        // back.
                        norneniaWcf.RepositorySetSecurityEx(
                            modifySite.ItemUri,
                            sourceAcl.Rights,
                            false,
                            connection,
                            transaction
                        );
                    }

                    transaction.Commit();
                }
            }

            // Unlike in create, the options are written on every modify with whatever
            // modifySite.Options holds, and this happens after the ACL transaction has committed.
            UnifyUserData settings = ServerContext.SettingsGet(NorneniaWcfService);

            settings.ServerSettings.ArchiveOptionSet(new ItemURI(modifySite.ItemUri), modifySite.Options);

            norneniaWcf.UserSetPublicData(typeof(UnifyUserData).FullName, settings.ToByteArray());

            ServerContext.ManagementRefreshConfiguration();

            searchManager.InvalidateCategoryResolver();

            log.MyInfo(
                "Goodbye!",
                nameof(GlobalSite_Modify)
            );
        }

        public GlobalSite GlobalSite_Get(string itemUri)
        {
            log.MyInfo(
                "Just connecting... Hello!",
                nameof(GlobalSite_Get)
            );

            log.Debug(() =>
                $"--> {nameof(GlobalSite_Get)}(" +
                    $"itemUri=\"{itemUri}\"" +
                $")"
            );

            GlobalSite site = new GlobalSite();

            // A null result, null item or empty property list all end in the same exception. No
            // site is returned for an unknown URI.
            ItemResult i = norneniaWcf.GetItem(itemUri);

            if (i == null ||
                i.Item == null ||
                i.Item.Properties == null ||
                i.Item.Properties.Count < 1)
            {
                throw new Exception("OMG Workplace didn't accepted query!");
            }

            site.Name = ElementManager.GetValueRequired<string>(i.Item.Properties, ElementField.Name);
            site.ItemUri = i.Item.TextUri;
            // The repository name is the WebDavName of the SiteItem whose RepositoryId matches the
            // item. First throws InvalidOperationException if none matches.
            site.Repository = SiteItems.First(g => g.RepositoryId == i.Item.RepositoryId).WebDavName;

            // The ACL is read without a connection or transaction, independent of any caller's
            // open transaction.
            AclInfo siteSecurity = norneniaWcf.RepositoryGetSecurity(site.ItemUri);

            if (siteSecurity == null || siteSecurity.Rights == null || siteSecurity.Rights.Count < 1)
            {
                throw new Exception("Workplace acl found is empty!");
            }

            // UserId above 0 with GroupId 0 becomes a user, and UserId 0 with GroupId above 0
            // becomes a group. Entries with both ids zero or both non-zero are ignored. Each id is
            // resolved one at a time through the internal getters.
            foreach (AssignedRights assignedRights in EnumerateAssignedRights(siteSecurity.Rights))
            {
                if (assignedRights.UserId > 0 && assignedRights.GroupId == 0)
                {
                    if (site.Users == null)
                    {
                        site.Users = new List<UnifyUser>();
                    }

                    site.Users.Add(UserGetById_Internal(assignedRights.UserId));

                    continue;
                }

                if (assignedRights.UserId == 0 && assignedRights.GroupId > 0)
                {
                    if (site.Groups == null)
                    {
                        site.Groups = new List<UnifyGroup>();
                    }

                    site.Groups.Add(GroupGetById_Internal(assignedRights.GroupId));
                }
            }

            UnifyUserData settings = ServerContext.SettingsGet(NorneniaWcfService);

            site.Options = settings.ServerSettings.ArchiveOptionFind(new ItemURI(site.ItemUri));

            log.MyInfo(
                "Goodbye!",
                nameof(GlobalSite_Get)
            );

            log.Debug(() => $"<-- {nameof(GlobalSite_Get)}() => {site}");

            return site;
        }

        /// <summary>
        /// Lazily yields the ACL entries that count as site membership. A direct user entry is
        /// skipped when some entry in the list has IsGroup true and IsGroupMember true for that
        /// user. For [group 3 containing user 9, user 9, user 12], it yields group 3 and user 12.
        /// The ToList copy is taken when enumeration starts, and the membership check runs against
        /// that copy.
        /// </summary>
        private IEnumerable<AssignedRights> EnumerateAssignedRights(List<AssignedRights> source)
        {
            List<AssignedRights> rights = source.ToList();

            foreach (AssignedRights assignedRights in rights)
            {
                // direct acl user to security inheritance assigned rights
                if (assignedRights.UserId > 0 && assignedRights.GroupId == 0)
                {
                    // direct acl user inherit group assignment
                    if (rights.Any(r =>
                        r.IsGroup &&
                        r.IsGroupMember(assignedRights.UserId))
                    )
                    {
                        continue;
                    }
                }

                yield return assignedRights;
            }
        }

        /// <summary>
        /// Maps the options stored for the URI to the WCF type, copying RetentionTimeMonth and
        /// StorageScheme into the explicit fields. When nothing is stored it returns null instead
        /// of an empty object.
        /// </summary>
        public Nornenia.WCF.ArchiveOptions ArchiveOptionsFindForUrl(string itemUri)
        {
            try
            {
                Nornenia.Unify.Common.ServerSettings.ArchiveOptions archiveOptions =
                    ServerContext
                    .SettingsGet(NorneniaWcfService)
                    .ServerSettings
                    .ArchiveOptionFind(new ItemURI(itemUri));

                if (archiveOptions == null)
                {
                    return null;
                }

                return new Nornenia.WCF.ArchiveOptions
                {
                    ExplicitRetentionTimeMonths = archiveOptions.RetentionTimeMonth,
                    ExplicitStorageSchemeId     = archiveOptions.StorageScheme,
                };
            }
            catch (Exception ex)
            {
                // Any failure, including one from parsing the URI into an ItemURI, is logged with
                // the URI and message. The exception is then rethrown with throw; so the original
                // stack trace is kept.
                log.Error("Error finding archive options for URL:" + itemUri + " => " + ex.Message, ex);
                throw;
            }
        }
        #endregion
    }
}
