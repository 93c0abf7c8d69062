/*
 * Shares documents and elements with users and groups, removes shares, and emails the people given
 * access. ShareElement and ShareDocument turn each permission entry into an AssignedRights record,
 * create the share on the server under the hierarchy of the chosen site, then optionally call
 * SendShareNotification and mark the item modified. SendShareNotification asks BuildNotifications
 * for up to two messages, one for users and one for groups, and fills them from a shared property
 * map. GetShareTemplates and GetShareGroupTemplates pick title and body from server settings by
 * item kind and language.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Messages;
using Nornenia.API;
using Nornenia.Security;
using Nornenia.Unify.Common;
using workplace.searchenginemodule;

namespace Nornenia.Unify.WCF
{
    public partial class UnifyWcf : IUnifyWcf, IUnifyFeed
    {
        #region IUnifyFeed Members

        /// <summary>
        /// Returns the document shares of the calling user; the id comes from CurrentNorneniaUser,
        /// and reading Id.Value throws if that id is unset.
        /// </summary>
        public List<DocumentShareInfo> GetShareInfosDocuments()
        {
            Nornenia.Unify.Common.Extensions.MyInfo(log, StringResources.GetString(28772), StringResources.GetString(32981));
            var result = shareManager.GetShareInfosDocuments(this, norneniaWcf.CurrentNorneniaUser.Id.Value);
            Nornenia.Unify.Common.Extensions.MyInfo(log, StringResources.GetString(28822), StringResources.GetString(32981));
            Nornenia.Unify.Common.Extensions.Debug(log, () => "ShareInfos get successfully");
            return result;
        }

        public string ShareElement(ElementShareInfo shareInfo, bool disableMailNotification = false)
        {
            Nornenia.Unify.Common.Extensions.MyInfo(log, StringResources.GetString(28772), StringResources.GetString(33026));
            Nornenia.Unify.Common.Extensions.Debug(log, () => $"Share element with name '{shareInfo.SharedName}' and URI '{shareInfo.ItemUri}'");
            var shareUri = string.Empty;

            // Group and user permissions both land in one rights list, but user and group ids are
            // also collected separately, because users and groups get separate messages.
            var norneniaRights = new List<AssignedRights>();
            var shareUserIds = new List<int>();
            var shareUserGroupIds = new List<int>();
            foreach (var rights in shareInfo.GroupPermissions)
            {
                var norneniaRight = new AssignedRights();
                // CreateNorneniaRights yields a pair: Item1 is the folder rights and Item2 the
                // document rights.
                var norneniaRightTuple = rights.Value.CreateNorneniaRights();
                // A group entry carries its group id with UserId 0; user entries below do the
                // reverse, so each record names exactly one grantee.
                norneniaRight.GroupId = rights.Key.ID;
                norneniaRight.UserId = 0;
                norneniaRight.FolderRights = norneniaRightTuple.Item1;
                norneniaRight.DocumentRights = norneniaRightTuple.Item2;
                norneniaRights.Add(norneniaRight);
                shareUserGroupIds.Add(norneniaRight.GroupId);
            }

            foreach (var rights in shareInfo.UserPermissions)
            {
                var norneniaRight = new AssignedRights();
                var norneniaRightTuple = rights.Value.CreateNorneniaRights();
                norneniaRight.GroupId = 0;
                norneniaRight.UserId = rights.Key.ID;
                norneniaRight.FolderRights = norneniaRightTuple.Item1;
                norneniaRight.DocumentRights = norneniaRightTuple.Item2;
                norneniaRights.Add(norneniaRight);
                shareUserIds.Add(norneniaRight.UserId);
            }

            // The site is picked by matching ItemId to SiteItemLocation. If none matches, the
            // method throws before anything is shared or sent, so no partial share is left behind.
            var si = SiteItems.FirstOrDefault(x => x.ItemId == shareInfo.SiteItemLocation);
            if (si == null)
            {
                log.Error("Please define at least one site!");
                throw new Exception("Please define at least one site!");
            }
            // The server creates the share under the site's hierarchy and returns the share URI;
            // that URI is what the caller gets back and what the notifications point at.
            shareUri = norneniaWcf.HierarchyShareItem(si.HierarchyId, shareInfo.SharedName, shareInfo.ItemUri, norneniaRights, shareInfo.SharedUntil);

            // Passing true for disableMailNotification still creates the share and sets the
            // status; only the emails are skipped.
            if (!disableMailNotification)
            {
                SendShareNotification(shareInfo, shareUserIds, shareUserGroupIds, shareUri);
            }

            // The item is marked modified with the flag true here, while ShareRemove passes false.
            SetItemStatuses(shareInfo.ItemUri, ItemStatuses.Modified, true);
            Nornenia.Unify.Common.Extensions.MyInfo(log, StringResources.GetString(28822), StringResources.GetString(33026));
            Nornenia.Unify.Common.Extensions.Debug(log, () => $"Share element '{shareInfo.ItemUri}' successfully. Shareuri is '{shareUri}'.");
            return shareUri;
        }

        /// <summary>
        /// Same steps as ShareElement, but the share is created through HierarchyShareDocument and
        /// the notification uses the DocumentShareInfo overload.
        /// </summary>
        public string ShareDocument(DocumentShareInfo shareInfo, bool disableMailNotification = false)
        {
            Nornenia.Unify.Common.Extensions.MyInfo(log, StringResources.GetString(28772), StringResources.GetString(33195));
            Nornenia.Unify.Common.Extensions.Debug(log, () => $"Share document with name '{shareInfo.SharedName}' and URI '{shareInfo.ItemUri}'");
            var shareUri = string.Empty;

            var norneniaRights = new List<AssignedRights>();
            var shareUserIds = new List<int>();
            var shareUserGroupIds = new List<int>();
            foreach (var rights in shareInfo.GroupPermissions)
            {
                var norneniaRight = new AssignedRights();
                var norneniaRightTuple = rights.Value.CreateNorneniaRights();
                norneniaRight.GroupId = rights.Key.ID;
                norneniaRight.UserId = 0;
                norneniaRight.FolderRights = norneniaRightTuple.Item1;
                norneniaRight.DocumentRights = norneniaRightTuple.Item2;
                norneniaRights.Add(norneniaRight);
                shareUserGroupIds.Add(norneniaRight.GroupId);
            }

            foreach (var rights in shareInfo.UserPermissions)
            {
                var norneniaRight = new AssignedRights();
                var norneniaRightTuple = rights.Value.CreateNorneniaRights();
                norneniaRight.GroupId = 0;
                norneniaRight.UserId = rights.Key.ID;
                norneniaRight.FolderRights = norneniaRightTuple.Item1;
                norneniaRight.DocumentRights = norneniaRightTuple.Item2;
                norneniaRights.Add(norneniaRight);
                shareUserIds.Add(norneniaRight.UserId);
            }

            var si = SiteItems.FirstOrDefault(x => x.ItemId == shareInfo.SiteItemLocation);
            if (si == null)
            {
                log.Error("Please define at least one site!");
                throw new Exception("Please define at least one site!");
            }
            // An exception here leaves no notification sent and no status changed, since both
            // steps follow this call.
            shareUri = norneniaWcf.HierarchyShareDocument(si.HierarchyId, shareInfo.SharedName, shareInfo.ItemUri, norneniaRights, shareInfo.SharedUntil);

            if (!disableMailNotification)
            {
                SendShareNotification(shareInfo, shareUserIds, shareUserGroupIds, shareUri);
            }

            SetItemStatuses(shareInfo.ItemUri, ItemStatuses.Modified, true);
            Nornenia.Unify.Common.Extensions.MyInfo(log, StringResources.GetString(28822), StringResources.GetString(33195));
            Nornenia.Unify.Common.Extensions.Debug(log, () => $"Share document '{shareInfo.ItemUri}' successfully. Shareuri is '{shareUri}'.");
            return shareUri;
        }

        /// <summary>
        /// Returns the server's answer unchanged. The local URI is stripped of its share and the
        /// item marked modified only when the server reports success; on false nothing else
        /// happens.
        /// </summary>
        public bool ShareRemove(string shareUri)
        {
            Nornenia.Unify.Common.Extensions.MyInfo(log, StringResources.GetString(28772), StringResources.GetString(33222));
            Nornenia.Unify.Common.Extensions.Debug(log, () => "Remove share for uri '" + shareUri + "'");
            var remove = norneniaWcf.HierarchyRemoveShare(shareUri);
            if (remove)
            {
                var iu = new ItemURI(shareUri);
                iu.RemoveShare();
                SetItemStatuses(iu, ItemStatuses.Modified, false);
            }
            Nornenia.Unify.Common.Extensions.MyInfo(log, StringResources.GetString(28822), StringResources.GetString(33222));
            Nornenia.Unify.Common.Extensions.Debug(log, () => "Remove share for uri '" + shareUri + "' done");
            return remove;
        }

        /// <summary>
        /// Seeds the property map with the shared name and the expiry as text, then hands off to
        /// the common overload. The ElementShareInfo overload below builds the same two entries.
        /// </summary>
        private void SendShareNotification(DocumentShareInfo shareInfo, List<int> shareUserIds, List<int> shareUserGroupIds, string shareUri)
        {
            var propertyMapping = new Dictionary<string, string>
            {
                {StringResources.GetString(33245), shareInfo.SharedName},
                {StringResources.GetString(33268), shareInfo.SharedUntil.ToString()}
            };
            SendShareNotification(propertyMapping, shareUserIds, shareUserGroupIds, shareUri);
        }

        private void SendShareNotification(ElementShareInfo shareInfo, List<int> shareUserIds, List<int> shareUserGroupIds, string shareUri)
        {
            var propertyMapping = new Dictionary<string, string>
            {
                {StringResources.GetString(33245), shareInfo.SharedName},
                {StringResources.GetString(33268), shareInfo.SharedUntil.ToString()}
            };
            SendShareNotification(propertyMapping, shareUserIds, shareUserGroupIds, shareUri);
        }

        /// <summary>
        /// Fills the placeholders shared by every message, then sends each message built for the
        /// users and groups.
        /// </summary>
        private void SendShareNotification(Dictionary<string, string> propertyMapping, List<int> shareUserIds, List<int> shareUserGroupIds, string shareUri)
        {
            var shareInfo = new API.ItemURI(shareUri);
            // Messages are built before RemoveShare runs, so the document or element choice for
            // templates is made on the URI exactly as the server returned it.
            var notificationMessages = BuildNotifications(shareUserIds, shareUserGroupIds, shareInfo);

            // From here on, HasEid and ShortUrl are read from this URI after RemoveShare has been
            // applied.
            shareInfo.RemoveShare();

            propertyMapping.Add("ByUser", norneniaWcf.WhoAmIEx().DisplayName);
            var relItem = SearchEngineModule.GetServices().ResolveUriToPath(norneniaWcf.CurrentNorneniaUser, new ItemURI(shareUri), true);
            // The first character of the resolved path is dropped. If resolution gives null, the
            // SHARELINK entry is simply not added, and any placeholder for it stays as is.
            var shareInfoRelItem = relItem?.Substring(1);
            if (!string.IsNullOrEmpty(shareInfoRelItem)) propertyMapping.Add("SHARELINK", UriLinkBuilder.BrowseItemUri(shareUri, shareInfoRelItem));

            // Items with an Eid are looked up as documents and cast to HierarchyItem. Other items
            // are looked up as tree items. Either way their WebDavName fills the item name
            // placeholder, under a different key for each kind.
            if (shareInfo.HasEid)
            {
                propertyMapping.Add(StringResources.GetString(33332), ((HierarchyItem)GetDocument(shareInfo.ShortUrl, false)).WebDavName);
            }
            else
            {
                propertyMapping.Add(StringResources.GetString(33351), GetTreeItemWithLinks(shareInfo.ShortUrl).WebDavName);
            }
            propertyMapping.Add("EDMAPIADDRESS", "https://127.0.0.1");
            propertyMapping.Add("EDMWEBSITEADDRESS", "https://127.0.0.1/Portal/Executecommand");
            propertyMapping.Add("EDMTIMEZONE", "UTC");

            // Every message gets the same property map, so user and group messages share the same
            // placeholder values.
            foreach (var notificationMessage in notificationMessages)
            {
                var messageId = SendNotificationWithReplacements(notificationMessage, propertyMapping);
            }
        }

        /// <summary>
        /// Returns zero, one or two messages: the user message first if any user ids were given,
        /// then the group message if any group ids were given. A null or empty list just skips its
        /// message.
        /// </summary>
        private List<NotificationMessage> BuildNotifications(List<int> shareUserIds, List<int> shareUserGroupIds, API.ItemURI itemUri)
        {
            var serverSettings = norneniaWcf.ServerSettings;

            var result = new List<NotificationMessage>();

            if (shareUserIds != null)
            {
                if (shareUserIds.Count > 0)
                {
                    //user notification
                    var notificationMessage = new NotificationMessage();
                    result.Add(notificationMessage);
                    notificationMessage.SenderName = serverSettings.ShareSenderName;
                    notificationMessage.SenderAddress = serverSettings.ShareSenderAddress;
                    var unifyMessageRecipients = new HashSet<MessageRecipientById>();
                    // Each user id becomes a To recipient. The email is looked up per user and is
                    // left null when UserGetById returns null.
                    shareUserIds.ForEach(x => unifyMessageRecipients.Add(new MessageRecipientById(x, MessageRecipientType.To) { Email = norneniaWcf.UserGetById(x)?.EMail }));
                    notificationMessage.Recipients = unifyMessageRecipients.ToList();

                    var title = string.Empty;
                    var bodyString = string.Empty;
                    // Title and body come from the user templates, chosen by item kind and server
                    // language.
                    GetShareTemplates(itemUri, out title, out bodyString);

                    notificationMessage.Title = title;
                    notificationMessage.Body = bodyString;
                }
            }

            //group notification
            if (shareUserGroupIds != null)
            {
                if (shareUserGroupIds.Count > 0)
                {
                    var notificationMessage = new NotificationMessage();
                    result.Add(notificationMessage);
                    // Group messages use their own sender settings and templates.
                    notificationMessage.SenderName = serverSettings.ShareGroupSenderName;
                    notificationMessage.SenderAddress = serverSettings.ShareGroupSenderAddress;
                    var unifyMessageRecipients = new HashSet<MessageRecipientById>();
                    // Group recipients are tagged RecipientType.Group and carry no Email here,
                    // unlike user recipients.
                    shareUserGroupIds.ForEach(x => unifyMessageRecipients.Add(new MessageRecipientById(x, MessageRecipientType.To) { Type = RecipientType.Group }));
                    notificationMessage.Recipients = unifyMessageRecipients.ToList();

                    string bodyString;
                    string title;
                    GetShareGroupTemplates(itemUri, out title, out bodyString);
                    notificationMessage.Title = title;
                    notificationMessage.Body = bodyString;

                }
            }

            // Recipients whose address is on the skip list are dropped once the messages are built.
            result.ForEach(x => x.Recipients.RemoveAll(y => serverSettings.SkipNotificationSenderEmails.Contains(y.Email)));
            result.ForEach(x =>
            {
                x.Recipients.RemoveAll(y => serverSettings.SkipNotificationSenderEmails.Contains(y.Email));

            });
            return result;
        }

        #endregion IUnifyFeed Members

        #region Private Helper

        /// <summary>
        /// Selects one of four settings pairs. Items with an Eid use the document templates and the
        /// rest use the element templates; within each, a Language equal to resource 290, ignoring
        /// case, picks the DE pair and any other value the EN pair. For example, a Language that
        /// differs from resource 290 on an item with an Eid yields ShareTitleDocumentEN and
        /// ShareTemplateDocumentEN.
        /// </summary>
        private void GetShareTemplates(API.ItemURI itemUri, out string title, out string bodyString)
        {
            var serverSettings = norneniaWcf.ServerSettings;
            // Both outputs are set first because out parameters must be assigned before returning,
            // even though every path below overwrites them.
            title = string.Empty;
            bodyString = string.Empty;
            if (itemUri.HasEid)
            {

                if (serverSettings.Language.Equals(StringResources.GetString(290), StringComparison.InvariantCultureIgnoreCase))
                {
                    title = serverSettings.ShareTitleDocumentDE;
                    bodyString = serverSettings.ShareTemplateDocumentDE;
                    return;
                }

                title = serverSettings.ShareTitleDocumentEN;
                bodyString = serverSettings.ShareTemplateDocumentEN;
                return;
            }

            //element
            if (serverSettings.Language.Equals(StringResources.GetString(290), StringComparison.InvariantCultureIgnoreCase))
            {
                title = serverSettings.ShareTitleElementDE;
                bodyString = serverSettings.ShareTemplateElementDE;
                return;
            }

            title = serverSettings.ShareTitleElementEN;
            bodyString = serverSettings.ShareTemplateElementEN;
        }

        /// <summary>
        /// Works the same way as GetShareTemplates, but reads the ShareGroup settings, so group
        /// recipients can get different wording from single users.
        /// </summary>
        private void GetShareGroupTemplates(API.ItemURI itemUri, out string title, out string bodyString)
        {
            var serverSettings = norneniaWcf.ServerSettings;
            title = string.Empty;
            bodyString = string.Empty;
            if (itemUri.HasEid)
            {

                if (serverSettings.Language.Equals(StringResources.GetString(290), StringComparison.InvariantCultureIgnoreCase))
                {
                    title = serverSettings.ShareGroupTitleDocumentDE;
                    bodyString = serverSettings.ShareGroupTemplateDocumentDE;
                    return;
                }

                title = serverSettings.ShareGroupTitleDocumentEN;
                bodyString = serverSettings.ShareGroupTemplateDocumentEN;
                return;
            }

            //element
            if (serverSettings.Language.Equals(StringResources.GetString(290), StringComparison.InvariantCultureIgnoreCase))
            {
                title = serverSettings.ShareGroupTitleElementDE;
                bodyString = serverSettings.ShareGroupTemplateElementDE;
                return;
            }

            title = serverSettings.ShareGroupTitleElementEN;
            bodyString = serverSettings.ShareGroupTemplateElementEN;
        }
        #endregion
    }
}
