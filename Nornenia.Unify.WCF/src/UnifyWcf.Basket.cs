/*
 * Provides user, group, plugin-file, basket, recent-folder and mailbox operations for the web
 * service. User lookups go through the process-wide MemoryCache before the user module Manager is
 * asked, and the result is mapped to a UnifyUser; group lookups go through CallNorneniaWcf with a
 * group cache key. Basket and recent-folder methods both read the current user's element links
 * from norneniaWcf and filter them by LinkType. Mailbox methods parse an item URI and proceed only
 * when its hierarchy id equals the standard mailbox hierarchy id. Many failures are logged and
 * turned into empty lists, null or false instead of being thrown.
 */
using inPoint.Common;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Nornenia.API;
using Nornenia.API.Result;
using Nornenia.Archive.API;
using Nornenia.Common;
using Nornenia.DB; using static Nornenia.DB.DBAccess;
using Nornenia.Unify.Common;
using Constants = inPoint.Common.Constants;
using Nornenia.Unify.CommonItemURI;
using Nornenia.WCF;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.IO;
using System.Linq;
using System.Runtime.Caching;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Web;
using System.Text.RegularExpressions;
using System.Web;
using workplace.server;
using workplace.server.docdeskmodule;
using wpcommon;

namespace Nornenia.Unify.WCF
{
    /// <summary>
    /// Main implementation for the web service.
    /// </summary>
    public partial class UnifyWcf : IUnifyWcf, IUnifyFeed
    {
        #region Misc

        /// <summary>
        /// Determines whether [is current user an internal tenant admin].
        /// </summary>
        /// <returns></returns>
        public bool UserIsTenantAdmin()
        {
            log.Info(() =>$"UserIsTenantAdmin");
            var norneniaUser = norneniaWcf.CurrentNorneniaUser;
            // Tenant-admin status is decided by the user module Manager for the user that
            // norneniaWcf reports as current; the result is logged before it is returned.
            bool isTenantAdmin = workplace.server.usermodule.Manager.IsTenantAdmin(norneniaUser);
            log.Info(() => $"UserIsTenantAdmin returns {isTenantAdmin}");
            return isTenantAdmin;
        }

        #endregion Misc

        #region Plugin methods

        /// <summary>
        /// Convert from <see cref="FileInfo">FileInfo</see> to <see cref="PluginInfo">PluginInfo</see>
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="physicalRootPath"></param>
        /// <returns></returns>
        private PluginInfo BuildPluginInfo(string filePath, string physicalRootPath)
        {
            var fileInfo = new FileInfo(filePath);
            // Hidden or system files yield null, so callers must skip null entries.
            if (fileInfo.Attributes.HasFlag(FileAttributes.Hidden) || fileInfo.Attributes.HasFlag(FileAttributes.System))
            {
                log.Info(() => $"Encounter unwanted plugins - will ignore - {filePath}");
                return null;
            }
            // PathName removes physicalRootPath from the full path, drops the separator left at
            // the start, then keeps only the directory part. For example, root "C:\plugins" and
            // file "C:\plugins\a\b.js" give "\a\b.js", then "a\b.js", then "a". FileDownloadUrl
            // swaps the application base directory for the BaseUrl app setting, turns backslashes
            // into slashes, then URL-path-encodes the result. The file is expected to lie below
            // both roots.
            var pluginInfo = new PluginInfo
            {
                FileName = Path.GetFileName(filePath),
                PathName = Path.GetDirectoryName(filePath
                .Replace(physicalRootPath, "").Substring(1)),
                FileSize = fileInfo.Length,
                LastWriteTimeUtc = fileInfo.LastWriteTimeUtc,
                FileDownloadUrl = HttpUtility.UrlPathEncode(filePath.Replace(
                AppDomain.CurrentDomain.BaseDirectory, ConfigurationManager.AppSettings["BaseUrl"]).Replace('\\', '/'))
            };
            return pluginInfo;
        }

        #endregion Plugin methods

        #region

        /// <summary>
        /// Get a user by id.
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        public Unify.Common.UnifyUser UserGetById_Internal(int userId)
        {
            // Returns null for an unknown user, and that null is passed on to the caller.
            UserDetails ud = GetUserDetailsByIdFromCacheOrDB(userId);
            if (ud == null)
            {
                return null;
            }

            // DisplayName falls back to Name when empty, Deleted is true for any positive value,
            // and a missing Guid or TenantId becomes Guid.Empty or 0.
            Unify.Common.UnifyUser user = new Unify.Common.UnifyUser
            {
                ID = ud.Id,
                Name = ud.Name,
                DisplayName = string.IsNullOrEmpty(ud.DisplayName) ? ud.Name : ud.DisplayName,
                Deleted = ud.Deleted > 0,
                Guid = ud.Guid ?? Guid.Empty,
                TenantId = ud.TenantId ?? 0,
            };
            // Only three principal sources are mapped; any other source leaves Type at its default
            // value.
            switch (ud.PrincipalSource)
            {
                case PrincipalSource.Internal:
                    user.Type = UserType.Internal;
                    break;

                case PrincipalSource.LDAP:
                    user.Type = UserType.LDAP;
                    break;

                case PrincipalSource.CloudUserStore:
                    user.Type = UserType.CloudAD;
                    break;
            }

            return user;
        }

        /// <summary>
        /// Get a user by id.
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        public UserDetails GetUserDetailsByIdFromCacheOrDB(int userId)
        {
            // MemoryCache.Default is shared by the whole process, so cached details are reused
            // across all requests.
            ObjectCache cache = MemoryCache.Default;
            // The key is the user-details prefix followed by the id, so user 42 is stored under
            // the prefix plus "42".
            string cachekey = Constants.CACHEKEY_USERDETAILSBYID + userId;
            if (cache.Contains(cachekey))
            {
                // A hit returns the cached object itself, so changes a caller makes to it are seen
                // by later callers until it expires.
                return (UserDetails)cache.Get(cachekey);
            }

            UserDetails userDetails = workplace.server.usermodule.Manager
                .GetUserDetailsById(userId, null, null);

            // Null results are not cached, so an unknown id reaches the user module on every call.
            if (userDetails == null)
            {
                return null;
            }
            else
            {
                // The expiration is absolute, counted from the time of caching, so entries are
                // refreshed after a fixed number of minutes however often they are read.
                CacheItemPolicy policy = new CacheItemPolicy
                {
                    // Set your cache expiration time
                    AbsoluteExpiration = DateTime.Now.AddMinutes(GlobalConstents.MINUTES_UNTIL_USER_AND_GROUP_DETAILS_CACHE_EXPIRES)
                };
                // MemoryCache.Add leaves an existing entry in place if another request cached the
                // same key first; this call still returns the object it fetched itself.
                cache.Add(cachekey, userDetails, policy);
                return userDetails;
            }
        }


        /// <summary>
        /// Gets the info about a group based on its Id.
        /// </summary>
        /// <param name="id">Group id</param>
        /// <returns></returns>
        public UnifyGroup GroupGetById(int id)
        {
            log.Info(() => $"GroupGetById - {id} - Serializing");
            // Thin logging wrapper; all the work is done by GroupGetById_Internal.
            var group = GroupGetById_Internal(id);
            log.Info(() => $"GroupGetById - {id} - Serialized");
            return group;
        }

        /// <summary>
        /// Gets the info about a group based on its Id.
        /// </summary>
        /// <param name="id">Group id</param>
        /// <returns></returns>
        public UnifyGroup GroupGetById_Internal(int id)
        {
            // CallNorneniaWcf receives a key made of the group-id prefix and the id, together with
            // the lambda that fetches the group from the nornenia service.
            var groupInfo = CallNorneniaWcf($"{Constants.CACHEKEY_GROUPSBYID}{id}", nornenia =>
            {
                return nornenia.GroupGetById(id);
            });

            var g = new UnifyGroup { ID = groupInfo.Id };
            g.Name = groupInfo.Name;
            // DisplayName falls back to Name when it is empty, as in the user mapping.
            g.DisplayName = !string.IsNullOrEmpty(groupInfo.DisplayName) ? groupInfo.DisplayName : groupInfo.Name;
            // An empty GroupGuid becomes Guid.Empty; any other text is parsed by the Guid
            // constructor, which throws FormatException on malformed input.
            g.Guid = string.IsNullOrEmpty(groupInfo.GroupGuid) ? Guid.Empty : new Guid(groupInfo.GroupGuid);
            g.TenantId = groupInfo.TenantId;
            return g;
        }


        /// <summary>
        /// Gets a list of LDAP domains available in the system.
        /// </summary>
        /// <returns></returns>
        public List<string> GetSearchAdDomains()
        {
            log.Info("GetSearchAdDomains");
            List<string> domains = new List<string>();
            try
            {
                // Any failure while reading the configured LDAP domain list is logged, and the
                // caller gets an empty list instead of an exception.
                domains.AddRange(ConfigurationFileManager.LdapDomainList);
            }
            catch (Exception ex)
            {
                log.Exception(ex, "GetSearchAdDomains");
            }
            log.Info(() => $"GetSearchAdDomains - found {domains.Count}");
            return domains;
        }
        #endregion

        #region Plateau 2 - Basket
        /// <summary>
        /// Get all documents currently in the Basket
        /// </summary>
        /// <returns>Documents in the Basket</returns>
        public List<HierarchyDocument> GetBasketDocuments()
        {
            // The result is never null: a user with no links, or none of type Basket, gets an
            // empty list.
            List<HierarchyDocument> basketDocs = new List<HierarchyDocument>();

            List<ElementLink> elementLinks = norneniaWcf.UserGetElementLinks();
            if (elementLinks != null)
            {
                if (elementLinks.Count > 0)
                {
                    // Each Basket link URL is resolved with GetDocument, passing false, and null
                    // results are dropped. Only UnauthorizedAccessException is caught per item, so
                    // a document the user may not see is skipped, while any other exception ends
                    // the whole call.
                    foreach (ElementLink elementLink in elementLinks.Where(p => p.LinkType == LinkType.Basket).ToList())
                    {
                        try
                        {
                            HierarchyDocument basketDoc = GetDocument(elementLink.Url, false);
                            if (basketDoc != null)
                            {
                                basketDocs.Add(basketDoc);
                            }
                        }
                        catch (UnauthorizedAccessException uax)
                        {
                            log.Exception(uax, $"User is not authorized to view basket element: {elementLink.Url} - {elementLink.Name}");
                        }
                    }
                }
            }
            return basketDocs;
        }

        public bool ClearBasket()
        {
            try
            {
                // Removes all Basket links of the current user in one call; other link types such
                // as Favorite are not passed here.
                norneniaWcf.UserDeleteAllElementLink(LinkType.Basket);
                return true;
            }
            catch (Exception ex)
            {
                // Any failure is logged and reported as false, not rethrown.
                log.Exception(ex, "");
                return false;
            }
        }
        #endregion

        #region Plateau 2 - Recent items

        /// <summary>
        /// Get recent folders
        /// </summary>
        /// <returns>List of recent folders</returns>
        [Obsolete("Replaced with GetRecentFoldersWithLinks(). Will be removed after 2020.4!", true)]
        public List<RecentHierarchyItem> GetRecentFolders()
        {
            // The Obsolete attribute has error set to true, so any code that still calls this
            // method fails to compile.
            var recentFolders = new List<RecentHierarchyItem>();

            List<ElementLink> elementLinks = norneniaWcf.UserGetElementLinks();

            // Favorite links are processed in the reverse of the order that UserGetElementLinks
            // returns them.
            foreach (ElementLink link in elementLinks.Where(p => p.LinkType == LinkType.Favorite).Reverse().ToList())
            {
                // The stored URL is converted to its original item URI before the breadcrumb is
                // looked up and returned.
                string itemUri = (string)new ItemUriUtil(link.Url).OriginalItemURI("RECENT_ITEMS_GET_RECENT_FOLDERS");
                string breadcrumb = string.Empty;
                try
                {
                    breadcrumb = GetBreadcrumb(itemUri);
                }
                catch (Exception ex)
                {
                    // could be that the element is e.g. internal documents and thus never resolvable to the client
                    // or an unrelated error scenario, therefore only catching this to keep the usability of site alive
                    log.Exception(ex, $"occurred on: {itemUri ?? "null"}");
                }
                // Links whose breadcrumb is empty, whether because it could not be resolved or
                // because the lookup threw, are left out of the result.
                if (!string.IsNullOrEmpty(breadcrumb))
                {
                    recentFolders.Add(new RecentHierarchyItem
                    {
                        Name = link.Name,
                        Breadcrumb = breadcrumb,
                        CreatedOn = link.CreatedOn,
                        ItemUri = itemUri
                    });
                }
            }
            return recentFolders;
        }

        public List<RecentHierarchyItem> GetRecentFoldersWithLinks()
        {
            var recentFolders = new List<RecentHierarchyItem>();

            List<ElementLink> elementLinks = norneniaWcf.UserGetElementLinks();

            // Same flow as GetRecentFolders, except the stored link URL is used as it is for the
            // breadcrumb lookup and as ItemUri, with no conversion.
            foreach (var link in elementLinks.Where(p => p.LinkType == LinkType.Favorite).Reverse().ToList())
            {
                var breadcrumb = string.Empty;
                try
                {
                    breadcrumb = GetBreadcrumb(link.Url);
                }
                catch (Exception ex)
                {
                    // could be that the element is e.g. internal documents and thus never resolvable to the client
                    // or an unrelated error scenario, therefore only catching this to keep the usability of site alive
                    log.Exception(ex, $"occurred on: {link.Url ?? "null"}");
                }
                if (!string.IsNullOrEmpty(breadcrumb))
                {
                    recentFolders.Add(new RecentHierarchyItem
                    {
                        Name = link.Name,
                        Breadcrumb = breadcrumb,
                        CreatedOn = link.CreatedOn,
                        ItemUri = link.Url
                    });
                }
            }
            return recentFolders;
        }
        #endregion
        #region Mailbox
        /// <summary>
        /// Gets the MailbBox Documents.
        /// </summary>
        /// <param name="itemUri">The ItemUri.</param>
        /// <returns></returns>
        public List<MailBoxDocument> GetMailBoxDocuments(string itemUri)
        {
            log.Info($"GetMailBoxDocuments - started");
            List<MailBoxDocument> returnList = new List<MailBoxDocument>();
            ItemURI parsedItemUri = null;

            try
            {
                // An item URI that cannot be parsed is logged and yields an empty list.
                parsedItemUri = new ItemURI(itemUri);
            }
            catch (Exception ex)
            {
                log.Exception(ex, "");
                return returnList;
            }

            // Documents are read only when the item lies in the standard mailbox hierarchy; any
            // other hierarchy is logged as an error and yields an empty list.
            int mailboxHID = norneniaWcf.GetStandardHierarchyId(Unify.Common.HierarchySiteType.Mailboxes);
            if (parsedItemUri.HierarchyID == mailboxHID)
            {
                try
                {
                    DocumentResult documents = norneniaWcf.GetDocuments(parsedItemUri.ToString(), -1, "", "");
                    if (documents != null && documents.Documents != null)
                    {
                        log.Info($"GetMailBoxDocuments - [{mailboxHID}:{parsedItemUri.Eid}] - returned {documents.Documents.Count} docs");
                        // A result with zero documents returns early with the empty list.
                        if (documents.Documents.Count <= 0)
                        {
                            return returnList;
                        }
                    }
                    else
                    {
                        log.Info("GetMailBoxDocuments - documents no found");
                        return returnList;
                    }
                    foreach (var document in documents.Documents)
                    {
                        // Documents without properties are skipped, and a failure creating one
                        // mailbox document is logged so the remaining documents are still
                        // returned.
                        if (document.Properties != null && document.Properties.Count > 0)
                        {
                            try
                            {
                                var mailboxDocument = ElementManager.CreateMailBoxDocument(document);
                                // The returned ItemURI is rebuilt from the document's TextUri and
                                // Eid, not taken from the itemUri argument.
                                mailboxDocument.ItemURI = new ItemURI(document.TextUri, new EID(document.Eid)).ToString();
                                returnList.Add(mailboxDocument);
                            }
                            catch (Exception ex)
                            {
                                log.Exception(ex, "");
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failure in the fetch or loop is logged and whatever was collected so far
                    // is returned.
                    log.Exception(ex, "");
                }
            }
            else
            {
                log.Error(() => $"Item is not a mailbox - {mailboxHID}");
            }
            return returnList;
        }

        /// <summary>
        /// Gets the MailbBox Document.
        /// </summary>
        /// <param name="itemUri">The ItemUri.</param>
        /// <returns></returns>
        public MailBoxDocument GetMailBoxDocument(string itemUri)
        {
            log.Info($"GetMailBoxDocument - started");
            // A URI that cannot be parsed returns this empty MailBoxDocument, while a wrong
            // hierarchy or a missing EID returns null, so callers have to handle both.
            var document = new MailBoxDocument();
            ItemURI parsedItemUri = null;

            try
            {
                // Unlike GetMailBoxDocuments, the URI goes through ItemUriUtil.OriginalItemURI
                // before its hierarchy id is checked.
                parsedItemUri = new ItemUriUtil(itemUri).OriginalItemURI("GETMAILBOXDOCUMENT");
            }
            catch (Exception ex)
            {
                log.Exception(ex, "");
                return document;
            }

            int mailboxHID = norneniaWcf.GetStandardHierarchyId(Unify.Common.HierarchySiteType.Mailboxes);
            if (parsedItemUri.HierarchyID == mailboxHID)
            {
                // A single document can be retrieved only when the URI carries an element id.
                if (parsedItemUri.HasEid)
                {
                    // Retrieval and mapping are not wrapped in try/catch, so their exceptions
                    // reach the caller. ItemURI is then set to the caller's original string, not
                    // to the converted URI.
                    document = ElementManager.CreateMailBoxDocument(norneniaWcf.DocumentRetrieve(parsedItemUri.ToString()));
                    document.ItemURI = itemUri;
                    return document;
                }
                else
                {
                    log.Error(() => $"GetMailBoxDocument - Have required EID for HID {mailboxHID}");
                }
            }
            else
            {
                log.Error(() => $"Item is not a mailbox - {mailboxHID}");
            }
            return null;
        }
        #endregion
    }
}
