/*
 * Stores and reads server-wide Unify settings, builds WebDAV HTTP and UNC paths for items, and
 * queries reminders for one or many item URIs. SetServerSettings and GetServerSettings share one
 * public-data key, so whatever the setter serialises is what the getter deserialises.
 * GetWebDavHttpPath and GetWebDavUNCPath both combine the configured WebDAV server URL from
 * GetWebDavServerUrl with a relative item path from ResolveItemPath, and return an empty string if
 * either part is empty. GetRemindersMultiItemUri runs GetReminders once per URI and merges the
 * results. The share-link helpers read links and their permissions over one database connection.
 */
using log4net;
using Nornenia.Archive;
using Nornenia.DB; using static Nornenia.DB.DBAccess;
using Nornenia.Unify.Common;
using Nornenia.Unify.CommonItemURI;
using ItemURI = Nornenia.API.ItemURI;
using Nornenia.WCF;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Text;
using workplace.server.docdeskmodule;

namespace Nornenia.Unify.WCF
{
    public partial class UnifyWcf : IUnifyWcf, IUnifyFeed
    {
        public void SetServerSettings(UnifyUserData settings)
        {
            var context = new SetSettingsContext { Settings = settings };
            // The description is passed as a delegate, so the logging extension builds the text
            // itself rather than the caller building it up front.
            Extensions.Info(log, new Func<string>(context.DescribeSettings));

            var currentUser = norneniaWcf.CurrentNorneniaUser;
            // Only a root user may change server settings; anyone else gets an
            // UnauthorizedAccessException whose message includes their user name.
            if (!workplace.server.usermodule.Manager.IsRootWithCache(currentUser.Id.Value))
            {
                throw new UnauthorizedAccessException(
                    ResourceStrings.StringLookup.GetString(33554) +
                    currentUser.Name +
                    ResourceStrings.StringLookup.GetString(33575));
            }

            // Settings without a ServerSettings part are rejected with a FormatException before
            // anything is written.
            if (settings.ServerSettings == null)
            {
                throw new System.FormatException(
                    ResourceStrings.StringLookup.GetString(33630));
            }
            else
            {
                // The whole UnifyUserData object is serialised, not only its ServerSettings part,
                // and stored under the same key that GetServerSettings reads.
                byte[] byteData = settings.ToByteArray();
                string key = ResourceStrings.StringLookup.GetString(64);

                norneniaWcf.UserSetPublicData(key, byteData);
                // The cache is cleared after the new bytes are written, so the next read through
                // the accessor reloads the stored data instead of serving the previous settings.
                ResourceStrings.NorneniaWcfAccessor.ClearCache();

                // The category resolver is invalidated last, so it is rebuilt against the settings
                // just stored.
                searchManager.InvalidateCategoryResolver();
            }

            Extensions.Info(log, new Func<string>(DelegateCache.Instance.BuildReminderHeading));
        }


        public UnifyUserData GetServerSettings()
        {
            var context = new GetSettingsContext();
            Extensions.Info(log, new Func<string>(DelegateCache.Instance.BuildReminderSummary));

            // Reads the bytes that SetServerSettings stored under the same resource key and
            // deserialises them with the counterpart of ToByteArray.
            context.User = UnifyUserData.CreateFromByteArray(norneniaWcf.UserGetPublicData(ResourceStrings.StringLookup.GetString(64)));

            Extensions.Info(log, new Func<string>(context.DescribeUser));
            return context.User;
        }

        /// <summary>
        /// Collects the share links the caller created, plus their IDs and the permission rows for
        /// those IDs, all over one connection.
        /// </summary>
        private List<ElementLink> GetCreatedShareLinks(int callerId, out int[] itemIDs, out List<ShareLinkPermissionDataRow> currentCallerShareLinkPermissions)
        {
            List<ElementLink> shareLinks = new List<ElementLink>();
            using (NorneniaDBConnection dBAccess = configuration.DbConnection)
            {
                shareLinks = dataAccess.GetShareLinksCreatedByUser(dBAccess, null, callerId);
                // The IDs and permission rows are taken before the RemoveAll below, so both out
                // values still include links that are then dropped from the returned list.
                itemIDs = shareLinks.Select<ElementLink, int>(DelegateCache.Instance.GetLinkId).ToArray();
                currentCallerShareLinkPermissions = dataAccess.GetShareLinkPermissions(dBAccess, null, itemIDs);
            }

            int removedLinksCount = shareLinks.RemoveAll(DelegateCache.Instance.HasDeskUser);
            return shareLinks;
        }

        /// <summary>
        /// Works in the opposite direction from GetCreatedShareLinks: it starts from the caller's
        /// permission rows and loads the links they refer to.
        /// </summary>
        private List<ElementLink> GetShareLinksByPermission(int callerId, out int[] itemIDs, out List<ShareLinkPermissionDataRow> currentCallerShareLinkPermissions)
        {
            List<ElementLink> shareLinks = new List<ElementLink>();
            using (NorneniaDBConnection dBAccess = configuration.DbConnection)
            {
                currentCallerShareLinkPermissions = dataAccess.GetShareLinkPermissions(dBAccess, null, callerId);
                // Distinct collapses duplicate link IDs, for example when the caller has several
                // permission rows for the same link.
                itemIDs = currentCallerShareLinkPermissions.Select<ShareLinkPermissionDataRow, int>(DelegateCache.Instance.GetPermissionLinkId).Distinct().ToArray();
                shareLinks = dataAccess.GetShareLinks(dBAccess, null, itemIDs);
            }

            // Two filters run in turn, and the links they remove are still present in itemIDs and
            // the permission list.
            int removedLinksCount = shareLinks.RemoveAll(DelegateCache.Instance.HasDeskUserAssigned);
            int removedNotVisibleLinks = shareLinks.RemoveAll(DelegateCache.Instance.LinkUrlLacksMarker);
            return shareLinks;
        }

        private string GetWebDavServerUrl()
        {
            // Reads a Hashtable configuration section; the first key holds the WebDAV root
            // directly.
            Hashtable hashtable = ConfigurationManager.GetSection(ResourceStrings.StringLookup.GetString(33689)) as Hashtable;

            string NetworkShareRoot = hashtable[ResourceStrings.StringLookup.GetString(33712)]?.ToString();
            // If that key is missing or empty, the root is built from a second key plus a fixed
            // suffix.
            if (string.IsNullOrEmpty(NetworkShareRoot))
            {
                NetworkShareRoot = hashtable[ResourceStrings.StringLookup.GetString(33737)]?.ToString() + ResourceStrings.StringLookup.GetString(33752);
            }

            return NetworkShareRoot;
        }

        /// <summary>
        /// Escapes each '/'-separated segment on its own, so the separators themselves are not
        /// percent-encoded; for example "a b/c" gives the segments "a%20b" and "c" before they are
        /// joined.
        /// </summary>
        private static string EscapePathSegments(string itemURLSuffix)
        {
            string[] escapedSegments = itemURLSuffix.Split(new[] { '/' });
            for (int ix = 0; ix < escapedSegments.Length; ++ix)
            {
                escapedSegments[ix] = Uri.EscapeDataString(escapedSegments[ix]);
            }
            return string.Join(ResourceStrings.StringLookup.GetString(12301), escapedSegments);
        }

        // Method resolves itemUri string to a relative WebDAV path of the item.
        private string ResolveItemPath(bool useBackslashes, string itemUri)
        {
            Nornenia.API.ItemURI item;
            try
            {
                // An unparsable URI is logged and turns into an empty string, which both public
                // path methods treat as "no path".
                item = new Nornenia.API.ItemURI(itemUri);
            }
            catch (Exception ex)
            {
                Extensions.Exception(log, ex, "");
                return string.Empty;
            }

            
            var user = norneniaWcf.CurrentNorneniaUser;
            // This tenant setting chooses between building the path locally from the URI parts and
            // asking the server to resolve it.
            if (GetSettingsProvider(user.TenantId).Convert<bool>(SettingsName.WdavUseNetworkShareAsRoot, false))
            {
                // Backslashes are used for the UNC form and forward slashes for the HTTP form.
                char separator = useBackslashes ? '\\' : '/';
                string documentName = null;
                
                // The document name is only looked up when the URI points to a document, so
                // documentName stays null for folder-only URIs.
                if (item.HasEid)
                {
                    var archive = NorneniaWCF.GetNorneniaArchive(user, Environment.MachineName);
                    IDocumentDescription desc = archive.RetrieveDesc(item.Eid);
                    documentName = desc.GetUserValue<string>(ResourceStrings.StringLookup.GetString(21877), desc.DocID);
                    // The name is percent-encoded only in the HTTP form; the hierarchy level
                    // strings added below are appended exactly as ToStringSimple returns them.
                    if (!useBackslashes)
                    {
                        documentName = Uri.EscapeDataString(documentName);
                    }
                }

                // A share path starts with the share's hierarchy ID and share ID instead of the
                // item's own hierarchy ID.
                if (item.IsShare)
                {
                    StringBuilder url = new StringBuilder(string.Format(ResourceStrings.StringLookup.GetString(33765), separator));
                    url.Append(item.ShareHierarchyId);
                    url.Append(separator);
                    url.Append(item.ShareId);
                    
                    var shareUrl = norneniaWcf.HierarchyGetShare(item.ShareId);
                    // If the share cannot be found, a warning is logged and an empty path is
                    // returned.
                    if (shareUrl == null)
                    {
                        log.Warn(ResourceStrings.StringLookup.GetString(33784) + itemUri + ResourceStrings.StringLookup.GetString(33849));
                        return string.Empty;
                    }

                    var uriShare = new ItemURI(shareUrl);

                    // If the share URI itself names a document, the path ends with the document
                    // name directly, with no levels or DocID.
                    if (documentName != null && uriShare.HasEid)
                    {
                        // The share itself is the document - append document name
                        url.Append(separator);
                        url.Append(documentName);
                        return url.ToString();
                    }

                    // Append hierarchy below the share and then the document
                    for (int i = uriShare.Hierarchy.LevelCount; i < item.Hierarchy.LevelCount; i++)
                    {
                        url.Append(separator);
                        url.Append(item.Hierarchy.Levels[i].ToStringSimple());
                    }

                    // Documents are addressed as DocID followed by the document name, each as its
                    // own path segment.
                    if (item.HasEid)
                    {
                        url.Append(separator);
                        url.Append(item.Eid.DocID);
                        url.Append(separator);
                        url.Append(documentName);
                    }

                    return url.ToString();
                }
                else //Not nested in share
                {
                    // Without a share, the path holds the item's hierarchy ID followed by every
                    // hierarchy level.
                    StringBuilder url = new StringBuilder(string.Format(ResourceStrings.StringLookup.GetString(33765), separator));
                    url.Append(item.HierarchyID);
                    foreach (var level in item.Hierarchy.Levels)
                    {
                        url.Append(separator);
                        url.Append(level.ToStringSimple());
                    }

                    if (item.HasEid)
                    {
                        url.Append(separator);
                        url.Append(item.Eid.DocID);
                        url.Append(separator);
                        url.Append(documentName);
                    }

                    return url.ToString();
                }
            }
            else //Resolve possible shared hierarchy paths
            {
                string relativeUrl;
                try
                {
                    // The server resolves the URI, including shared hierarchy paths; any failure
                    // is logged together with the URI and gives an empty result.
                    relativeUrl = norneniaWcf.WebDavResolveUriToFullPath(itemUri);
                }
                catch (Exception ex)
                {
                    Extensions.Exception(log, ex,
                        string.Format(ResourceStrings.StringLookup.GetString(33902), ResourceStrings.StringLookup.GetString(33939), itemUri ?? ResourceStrings.StringLookup.GetString(30443)));
                    return string.Empty;
                }

                // The UNC form only swaps the separators, while the HTTP form percent-encodes each
                // segment.
                if (useBackslashes)
                {
                    return relativeUrl.Replace('/', '\\');
                }
                return UnifyWcf.EscapePathSegments(relativeUrl);
            }

        }

        public string GetWebDavHttpPath(string itemUri)
        {
            var report = new ReportBuilder();
            report.Label = itemUri;
            Extensions.Info(log, new Func<string>(report.BuildLine));
            // The URI is first normalised with OriginalItemUri, and the report label is then
            // updated so the summary logged later shows the normalised value.
            itemUri = new Nornenia.API.ItemUriUtil(itemUri).OriginalItemUri(ResourceStrings.StringLookup.GetString(34000));
            report.Label = itemUri;

            string webDavAccess = GetWebDavServerUrl();
            // With no configured WebDAV root there is nothing to build on, so the result is empty.
            if (string.IsNullOrEmpty(webDavAccess))
            {
                return string.Empty;
            }

            string itemUriPath = ResolveItemPath(false, itemUri);
            if (string.IsNullOrEmpty(itemUriPath))
            {
                return string.Empty;
            }

            // The server URL and the relative path are joined as they are, with no separator added
            // between them.
            StringBuilder httpPath = new StringBuilder(webDavAccess);
            report.Output = httpPath;
            httpPath.Append(itemUriPath);

            Extensions.Info(log, new Func<string>(report.BuildSummary));
            return httpPath.ToString();
       }

        /// <summary>
        /// Builds the UNC form of the WebDAV location from the host, scheme and port of the
        /// configured server URL, followed by the backslash-separated item path.
        /// </summary>
        public string GetWebDavUNCPath(string itemUri)
        {
            var report = new ReportLineWriter();
            report.Label = itemUri;
            Extensions.Info(log, new Func<string>(report.FormatLabelLine));
            itemUri = new Nornenia.API.ItemUriUtil(itemUri).OriginalItemUri(ResourceStrings.StringLookup.GetString(34035));
            report.Label = itemUri;

            string webDavAccess = GetWebDavServerUrl();
            if (string.IsNullOrEmpty(webDavAccess))
            {
                return string.Empty;
            }

            string itemUriPath = ResolveItemPath(true, itemUri);
            if (string.IsNullOrEmpty(itemUriPath))
            {
                return string.Empty;
            }

            // The Uri constructor throws if the configured root is not an absolute URI.
            Uri uri = new Uri(webDavAccess);

            StringBuilder httpsPath = new StringBuilder();
            report.Output = httpsPath;
            httpsPath.Append(ResourceStrings.StringLookup.GetString(34068) + uri.Host);
            // HTTPS roots get an extra fixed segment after the host; HTTP roots do not.
            if (uri.Scheme == Uri.UriSchemeHttps)
            {
                httpsPath.Append(ResourceStrings.StringLookup.GetString(34073));
            }

            // The port is written only when it is not the scheme's default, so a root on port 443
            // under HTTPS adds no port part but one on port 8443 does.
            if (!uri.IsDefaultPort)
            {
                httpsPath.Append(ResourceStrings.StringLookup.GetString(34082) + uri.Port.ToString());
            }

            httpsPath.Append(ResourceStrings.StringLookup.GetString(34085));
            // The URL path is turned into a UNC path, so "/dav/" becomes "\dav\" before the item
            // path is appended.
            httpsPath.Append(uri.AbsolutePath.Replace('/', '\\'));
            httpsPath.Append(itemUriPath);

            Extensions.Info(log, new Func<string>(report.FormatOutputLine));
            return httpsPath.ToString();
        }

        /// <summary>
        /// Returns the value of the first parameter whose name matches the ObjName column. A null
        /// value and a missing parameter both give an empty string.
        /// </summary>
        private string GetHierarchyColumnValue(List<Nornenia.API.NameValue> parameters)
        {
            foreach (Nornenia.API.NameValue nowParam in parameters)
            {
                if (nowParam.Name == HierarchyDocument.ColumnName(DocumentField.ObjName))
                {
                    switch (nowParam.Value == null)
                    {
                        case true:
                            return "";
                        case false:
                            return nowParam.Value.ToString();
                    }
                }
            }

            return string.Empty;
        }
        
        /// <summary>
        /// Get filtered remidners.
        /// </summary>
        /// <param name="creatorId">(int?) - creator user id of the reminder</param>
        /// <param name="recipientUserId">(int?) - recipient user id of the reminder</param>
        /// <param name="recipientGroupId">(int?) - recipient group id of the reminder</param>
        /// <param name="reminderDateFrom">(DateTime?) - reminder date from</param>
        /// <param name="itemURI">(string) - item URI of the desired item(s)</param>
        /// <param name="itemIncludeSubtree">(bool) - include subtree of the item</param>
        /// <param name="fillOptions">(enum) - defines what additional properties will be retrieved from DMS storage</param>
        /// <returns>
        /// (List(Reminder)) - List of filtered items
        /// </returns>
        public List<Reminder> GetReminders(int? creatorId = null, int? recipientUserId = null, int? recipientGroupId = null,
            DateTime? reminderDateFrom = null, string itemURI = null, bool itemIncludeSubtree = false,
            Reminder.FillOptions fillOptions = Reminder.FillOptions.None,
            Reminder.CustomFilter filter = Reminder.CustomFilter.None)
        {
            // The query object is used only for debug log text, and its property names differ from
            // the parameters they hold.
            var query = new ReminderQuery
            {
                TypeId = creatorId,
                GroupId = recipientUserId,
                StatusId = recipientGroupId,
                DueDate = reminderDateFrom,
                Keyword = itemURI,
                IncludeCompleted = itemIncludeSubtree,
                Options = fillOptions,
                Filter = filter
            };
            Extensions.MyInfo(log, ResourceStrings.StringLookup.GetString(28772), ResourceStrings.StringLookup.GetString(34108));
            Extensions.Debug(log, new Func<string>(query.DescribeFilters));

            var filteredReminders = new List<Reminder>();
            // query.Reminders is reassigned after each new list, so the lazily built log text
            // always describes the current result.
            query.Reminders = filteredReminders;
            try
            {
                // A null itemURI yields a null short URL, which is passed on to the reminder
                // manager as it is.
                string itemURIStr = norneniaWcf.CreateItemUriIfNotNull(itemURI, false, true, ResourceStrings.StringLookup.GetString(34108))?.ShortUrl;
                filteredReminders = reminderManager.GetReminders(norneniaWcf, creatorId, recipientUserId, recipientGroupId, reminderDateFrom, itemURIStr, itemIncludeSubtree);
                query.Reminders = filteredReminders;
            }
            catch (Exception e)
            {
                // Lookup failures are logged but not rethrown, so the method goes on with an empty
                // list and still returns a list.
                Extensions.MyError(log, ResourceStrings.StringLookup.GetString(34133), e, ResourceStrings.StringLookup.GetString(34108));
            }

            // Fill and the custom filter run even after a failed lookup; on the empty list they
            // simply produce an empty result.
            FillReminders(norneniaWcf, filteredReminders, fillOptions);

            filteredReminders = reminderManager.ApplyCustomFilter(filter, filteredReminders);
            query.Reminders = filteredReminders;

            Extensions.MyInfo(log, ResourceStrings.StringLookup.GetString(28822), ResourceStrings.StringLookup.GetString(34108));
            Extensions.Debug(log, new Func<string>(query.DescribeReminderCount));

            return filteredReminders;
        }

        /// <summary>
        /// Get filtered reminders by multiple item URIs
        /// </summary>
        /// <param name="itemURIs">(IEnumerable{string}) - collection of item URIs for filtering</param>
        /// <param name="creatorId">(int?) - creator user id of the reminder</param>
        /// <param name="recipientUserId">(int?) - recipient user id of the reminder</param>
        /// <param name="recipientGroupId">(int?) - recipient group id of the reminder</param>
        /// <param name="reminderDateFrom">(DateTime?) - reminder date from</param>
        /// <param name="itemIncludeSubtree">(bool) - include subtree of the item</param>
        /// <param name="fillOptions">(enum) - defines what additional properties will be retrieved from DMS storage</param>
        /// <returns>
        /// (List(Reminder)) - List of filtered items
        /// </returns>
        public List<Reminder> GetRemindersMultiItemUri(IEnumerable<string> itemURIs, int? creatorId = null, int? recipientUserId = null, int? recipientGroupId = null,
            DateTime? reminderDateFrom = null, bool itemIncludeSubtree = false,
            Reminder.FillOptions fillOptions = Reminder.FillOptions.None,
            Reminder.CustomFilter filter = Reminder.CustomFilter.None)
        {
            var query = new ReminderBatchQuery
            {
                ItemUris = itemURIs,
                TypeId = creatorId,
                GroupId = recipientUserId,
                StatusId = recipientGroupId,
                DueDate = reminderDateFrom,
                IncludeCompleted = itemIncludeSubtree,
                Options = fillOptions,
                Filter = filter
            };
            Extensions.MyInfo(log, ResourceStrings.StringLookup.GetString(28772), ResourceStrings.StringLookup.GetString(34210));
            Extensions.Debug(log, new Func<string>(query.DescribeItemQuery));

            var filteredReminders = new List<Reminder>();
            query.Reminders = filteredReminders;

            try
            {
                // Each URI goes through GetReminders, which already fills and filters its own
                // results. Reminders matching several URIs are added once per URI, because nothing
                // removes duplicates.
                foreach (string itemURI in itemURIs)
                {
                    filteredReminders.AddRange(GetReminders(creatorId, recipientUserId, recipientGroupId, reminderDateFrom, itemURI, itemIncludeSubtree, fillOptions, filter));
                }
            }
            catch (Exception ex)
            {
                Extensions.Exception(log, ex,
                    string.Format(
                        ResourceStrings.StringLookup.GetString(34259),
                        Extensions.ToStringEx(itemURIs),
                        Extensions.ToStringEx(creatorId), Extensions.ToStringEx(recipientUserId), Extensions.ToStringEx(recipientGroupId), Extensions.ToStringEx(reminderDateFrom), itemIncludeSubtree, Extensions.ToStringEx(fillOptions), Extensions.ToStringEx(filter)));
            }

            // The merged list is filled and filtered once more as a whole, with the same options
            // that were passed to each GetReminders call.
            FillReminders(norneniaWcf, filteredReminders, fillOptions);

            filteredReminders = reminderManager.ApplyCustomFilter(filter, filteredReminders);
            query.Reminders = filteredReminders;

            Extensions.MyInfo(log, ResourceStrings.StringLookup.GetString(28822), ResourceStrings.StringLookup.GetString(34210));
            Extensions.Debug(log, new Func<string>(query.DescribeReminderCount));

            return filteredReminders;
        }
    }
}
