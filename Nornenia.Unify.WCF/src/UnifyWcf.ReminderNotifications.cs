/*
 * Handles reminder deletion and builds and sends notification emails for reminders. The three
 * delete entry points funnel into DeleteReminderCore, which runs a fixed sequence: look up the
 * reminder, delete its linked notification message, delete the reminder through reminderManager,
 * then mark the linked item's status as Deleted. DeleteItemDependentObjects runs that admin path
 * for every reminder returned for an item, then marks the item itself. For reminder emails,
 * BuildReminderMessage picks the sender, recipients and a template from the server settings.
 * BuildReminderNotification then fills a token dictionary, and SendNotificationWithReplacements
 * substitutes the tokens and sends the message through norneniaWcf, returning the Guid it gives
 * back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using Nornenia.Unify.Common;
using Nornenia.Archive;
using Nornenia.WCF;
using log4net;
using System.ServiceModel.Activation;
using inPoint.Utils;
using Nornenia.API;
using System.Linq.Expressions;

namespace Nornenia.Unify.WCF
{
    public partial class UnifyWcf : IUnifyWcf, IUnifyFeed
    {
        #region Reminder
        public Reminder GetReminder(int reminderID)
        {
            log.MyInfo("Started...", nameof(GetReminder));

            log.Debug(() => $"{nameof(reminderID)}:{reminderID}");

            // The manager's result is returned as is, with no existence check at this level.
            Reminder reminder = reminderManager.GetReminderById(reminderID);

            log.MyInfo("Completed.", nameof(GetReminder));
            log.Debug(() => $"{nameof(reminderID)}:{reminderID}, {nameof(reminder.ReminderID)}:{reminder.ReminderID}");

            return reminder;
        }

        /// <summary>
        /// Passes isAdmin = true to the core. With deleteDependentObjects false, the reminder is
        /// never looked up first, so an unknown ID is not rejected here and reaches
        /// reminderManager.DeleteReminderAdmin directly.
        /// </summary>
        public void DeleteReminderAdmin(int reminderID, bool deleteDependentObjects = true)
        {
            log.MyInfo("Started...", nameof(DeleteReminderAdmin));

            log.Debug(() => $"{nameof(reminderID)}:{reminderID}, {nameof(deleteDependentObjects)}:{deleteDependentObjects}");

            DeleteReminderCore(reminderID, deleteDependentObjects, true);

            log.MyInfo("Completed.", nameof(DeleteReminderAdmin));
        }

        /// <summary>
        /// Passes isAdmin = false, which forces the core to load the reminder even when
        /// deleteDependentObjects is false, because reminderManager.DeleteReminder receives the
        /// loaded reminder.
        /// </summary>
        public void DeleteReminder(int reminderID, bool deleteDependentObjects = true)
        {
            log.MyInfo("Started...", nameof(DeleteReminder));

            log.Debug(() => $"{nameof(reminderID)}:{reminderID}, {nameof(deleteDependentObjects)}:{deleteDependentObjects}");

            DeleteReminderCore(reminderID, deleteDependentObjects, false);

            log.MyInfo("Completed.", nameof(DeleteReminder));
        }

        /// <summary>
        /// The steps run in order: lookup, dependent cleanup, deletion, item status. Each failing
        /// step logs the three arguments and rethrows, so later steps are skipped. For example, if
        /// deleting the notification message throws, the reminder itself stays in place and the
        /// item status is untouched.
        /// </summary>
        private void DeleteReminderCore(int reminderID, bool deleteDependentObjects, bool isAdmin)
        {
            #region check argument & get reminder info

            Reminder reminderInfo = null;
            string reminderItemUri = string.Empty;

            // A lookup is needed in two cases: when dependents are deleted, because
            // NotificationMessageID and ItemUri come from the reminder, and on the non-admin path,
            // because the reminder object is handed to the manager. An admin deletion without
            // dependents leaves reminderInfo null.
            if (deleteDependentObjects || !isAdmin)
            {
                try
                {
                    reminderInfo = reminderManager.GetReminderById(reminderID);

                    // A missing reminder becomes an ArgumentException, which the catch below logs
                    // and rethrows like any lookup failure.
                    if (reminderInfo == null)
                    {
                        // This means fail delete request
                        throw new ArgumentException(string.Format("Reminder[ID:{0}] not exist !", reminderID), "reminderID");
                    }
                }
                catch (Exception e)
                {
                    log.Exception(e, $"{nameof(reminderID)}:{reminderID}, {nameof(deleteDependentObjects)}:{deleteDependentObjects}, {nameof(isAdmin)}:{isAdmin}");
                    // A bare throw keeps the original exception and its stack trace for the
                    // caller.
                    throw;
                }
            }

            #endregion

            #region delete dependent objects

            if (deleteDependentObjects)
            {
                try
                {
                    // reminderInfo is non-null here, because the condition above also covers
                    // deleteDependentObjects and rejects a null lookup.
                    if (reminderInfo.NotificationMessageID.HasValue)
                    {
                        DeleteNotificationMessage(reminderInfo.NotificationMessageID.Value);
                    }
                    // The URI is captured only on this branch, so the item status update at the
                    // end happens only when dependents are deleted.
                    reminderItemUri = reminderInfo.ItemUri;
                }
                catch (Exception e)
                {
                    log.Exception(e, $"{nameof(reminderID)}:{reminderID}, {nameof(deleteDependentObjects)}:{deleteDependentObjects}, {nameof(isAdmin)}:{isAdmin}");
                    throw;
                }
            }

            #endregion

            #region delete reminder

            try
            {
                if (isAdmin)
                {
                    reminderManager.DeleteReminderAdmin(norneniaWcf, reminderID);
                }
                else
                {
                    reminderManager.DeleteReminder(norneniaWcf, reminderID, reminderInfo);
                }
            }
            catch (Exception e)
            {
                log.Exception(e, $"{nameof(reminderID)}:{reminderID}, {nameof(deleteDependentObjects)}:{deleteDependentObjects}, {nameof(isAdmin)}:{isAdmin}");
                throw;
            }

            #endregion

            #region update status of the item linked to the deleted reminder

            // This runs only after the reminder deletion succeeded, and only if the reminder
            // carried a non-empty ItemUri.
            if (!string.IsNullOrEmpty(reminderItemUri))
            {
                this.SetItemStatuses(reminderItemUri, ItemStatuses.Deleted, false);
            }

            #endregion
        }

        /// <summary>
        /// Removes every reminder tied to an item, each with its dependents, then marks the item
        /// Deleted.
        /// </summary>
        public void DeleteItemDependentObjects(string itemUriOrLink)
        {
            log.MyInfo("Started...", nameof(DeleteItemDependentObjects));
            log.Debug(() => $"{nameof(itemUriOrLink)}:{itemUriOrLink}");

            // Normalizes the argument through ItemUriUtil. The resulting URI is used both for the
            // reminder query and for the final status update.
            itemUriOrLink = new ItemUriUtil(itemUriOrLink).VerifyNoDocument().OriginalItemUri();

            // delete reminders associated with itemUri
            try
            {
                // Group, user and reminder ID are passed as null, so the item URI is the only
                // filter given to GetReminders.
                int? groupID = null;
                int? userID = null;
                int? reminderID = null;

                // Each reminder goes through the admin path with dependents, so its notification
                // message is deleted and the item status is set per reminder and again below. Any
                // failure propagates, and the final status update is then skipped.
                foreach (var rem in GetReminders(groupID, userID, reminderID, null, itemUriOrLink, true, Reminder.FillOptions.None))
                {
                    // reminderID is reused as the loop variable and is only used to pass the
                    // current reminder's ID on.
                    reminderID = rem.ReminderID;
                    DeleteReminderAdmin(reminderID.Value, true);
                }
            }
            catch (Exception e)
            {
                log.Exception(e, "[" + itemUriOrLink.ToStringEx() + "]");
                throw e;
            }

            // set item status to deleted
            this.SetItemStatuses(itemUriOrLink, ItemStatuses.Deleted, false);

            log.MyInfo("Completed.", nameof(DeleteItemDependentObjects));
        }
        #endregion

        #region Notification

        /// <summary>
        /// Sends an HTML email to the message's recipients and returns the Guid from
        /// NotificationSendEmailsByIdAsHtml. The passed-in message is changed in place when its
        /// sender fields are filled from configuration.
        /// </summary>
        public Guid CreateNotificationMessageRecipientsById(NotificationMessage message)
        {
            log.Info(() => $"{nameof(message)}:{message}");

            List<Ixvavik.Notification.RecipientById> recipients = new List<Ixvavik.Notification.RecipientById>();

            foreach (var rec in message.Recipients)
            {
                var recipientById = new Ixvavik.Notification.RecipientById()
                {
                    Id = rec.Id
                };

                // A recipient whose Type is neither User nor Group keeps the default RecipientType
                // of RecipientById.
                switch (rec.Type)
                {
                    case RecipientType.User:
                        recipientById.RecipientType = Ixvavik.Notification.RecipientType.User;
                        break;
                    case RecipientType.Group:
                        recipientById.RecipientType = Ixvavik.Notification.RecipientType.Group;
                        break;
                }

                recipients.Add(recipientById);
            }

            // SenderName & SenderAddress are optional parameters
            if (string.IsNullOrEmpty(message.SenderName))
            {
                // ConfigurationManager.AppSettings returns null for a missing key, so an unset key
                // leaves the sender name null.
                message.SenderName = System.Configuration.ConfigurationManager.AppSettings["emailsender"];
            }
            if (string.IsNullOrEmpty(message.SenderAddress))
            {
                message.SenderAddress = System.Configuration.ConfigurationManager.AppSettings["emailsenderaddress"];
            }

            Guid result = norneniaWcf.NotificationSendEmailsByIdAsHtml(
                message.SenderName,
                message.SenderAddress,
                NotificationMessage.All,
                recipients.ToArray(),
                message.Title,
                message.Body,
                ToNotificationPriority(message.Priority),
                message.DeliveryDate
            );

            log.Info(() => $"{nameof(result)}:{result}");

            return result;
        }

        /// <summary>
        /// Maps reminder priority to notification priority. Normal becomes Medium, and any value
        /// not listed also falls back to Medium through the initial assignment.
        /// </summary>
        private static Ixvavik.Notification.Priority ToNotificationPriority(ReminderPriority rpr)
        {
            Ixvavik.Notification.Priority np = Ixvavik.Notification.Priority.Medium;
            switch (rpr)
            {
                case ReminderPriority.High:
                    np = Ixvavik.Notification.Priority.High;
                    break;
                case ReminderPriority.Normal:
                    np = Ixvavik.Notification.Priority.Medium;
                    break;
                case ReminderPriority.Low:
                    np = Ixvavik.Notification.Priority.Low;
                    break;
            }
            return np;
        }

        public void DeleteNotificationMessage(Guid notificationMessageGuid)
        {
            log.Info(() => $"{nameof(notificationMessageGuid)}:{notificationMessageGuid}");

            // DeleteReminderCore calls this for the reminder's NotificationMessageID before
            // deleting the reminder.
            norneniaWcf.NotificationDelete(notificationMessageGuid);

            log.Info(() => "Completed.");
        }

        /// <summary>
        /// Public wrapper that logs around BuildReminderNotification and returns the same Guid.
        /// </summary>
        public Guid CreateReminderNotificationMessage(Reminder reminderEntry)
        {
            log.Info(() => $"{nameof(reminderEntry)}:{reminderEntry}");

            Guid result = BuildReminderNotification(reminderEntry);

            log.Info(() => $"{nameof(result)}:{result}");

            return result;
        }

        private Guid BuildReminderNotification(Reminder reminderEntry)
        {
            log.Info(() => $"{nameof(reminderEntry)}:{reminderEntry}");

            // The message carries a title and body template chosen by recipient kind, item kind
            // and language. The tokens in it are replaced only in
            // SendNotificationWithReplacements.
            NotificationMessage messageEntry = BuildReminderMessage(reminderEntry);

            // Title takes the reminder's Reason, Username takes the display name of the current
            // caller as returned by WhoAmIEx, and Link takes a browse URI built from the item URI
            // and its breadcrumb.
            Dictionary<string, string> replDict = new Dictionary<string, string>
            {
                { Nornenia.Unify.Common.NotificationMessageTokens.Title, reminderEntry.Reason },
                { Nornenia.Unify.Common.NotificationMessageTokens.Username, norneniaWcf.WhoAmIEx().DisplayName },
                { Nornenia.Unify.Common.NotificationMessageTokens.Link, UriLinkBuilder.BrowseItemUri(reminderEntry.ItemUri, GetBreadcrumb(reminderEntry.ItemUri)) }
            };

            // ObjectName is added only for a document or a folder. For anything else, that token
            // is left in the text, because ReplacePlaceholders only replaces keys present in the
            // dictionary.
            if (reminderEntry.IsDocument)
            {
                // Doc name
                replDict.Add(NotificationMessageTokens.ObjectName, ((HierarchyItem)GetDocument((string)reminderEntry.ItemURI, false)).WebDavName);
            }
            else if (reminderEntry.IsFolder)
            {
                // Folder name
                replDict.Add(NotificationMessageTokens.ObjectName, GetTreeItemWithLinks((string)reminderEntry.ItemURI).WebDavName);
            }

            // Application
            replDict.Add(NotificationMessageTokens.Application, "Unify");
            // Language: English alway
            replDict.Add(NotificationMessageTokens.Language, "English");
            // Version
            replDict.Add(NotificationMessageTokens.Version, "1.0.4.0");

            Guid result = SendNotificationWithReplacements(messageEntry, replDict);

            log.Info(() => $"{nameof(result)}:{result}");

            return result;
        }

        /// <summary>
        /// Same recipient mapping as CreateNotificationMessageRecipientsById. Sender fields are not
        /// defaulted here, since BuildReminderMessage already set them from the server settings.
        /// </summary>
        private Guid SendNotificationWithReplacements(NotificationMessage message, Dictionary<string, string> replacementDict)
        {
            log.Info(() => $"{nameof(message)}:{message}");

            List<Ixvavik.Notification.RecipientById> recipients = new List<Ixvavik.Notification.RecipientById>();

            foreach (var rec in message.Recipients)
            {
                var recipientById = new Ixvavik.Notification.RecipientById()
                {
                    Id = rec.Id
                };

                switch (rec.Type)
                {
                    case RecipientType.User:
                        recipientById.RecipientType = Ixvavik.Notification.RecipientType.User;
                        break;
                    case RecipientType.Group:
                        recipientById.RecipientType = Ixvavik.Notification.RecipientType.Group;
                        break;
                }

                recipients.Add(recipientById);
            }


            // With a null or empty dictionary, the title and body templates are sent unchanged.
            if (replacementDict != null && replacementDict.Count > 0)
            {
                message.Title = ReplacePlaceholders(message.Title, replacementDict);
                // Body values are HTML-encoded because the body is sent as HTML; the title gets
                // the raw values. Example: a reason "A & B" goes into the title as "A & B" and
                // into the body as "A &amp; B".
                message.Body = ReplacePlaceholders(message.Body, replacementDict.ToDictionary(kp => kp.Key, kp => System.Net.WebUtility.HtmlEncode(kp.Value)));
            }

            // The title and body are overwritten on the passed-in message before sending, so the
            // message object holds the final text afterwards.
            Guid result = norneniaWcf.NotificationSendEmailsByIdAsHtml(
                message.SenderName,
                message.SenderAddress,
                NotificationMessage.All,
                recipients.ToArray(),
                message.Title,
                message.Body,
                ToNotificationPriority(message.Priority),
                message.DeliveryDate
            );

            log.Info(() => $"{nameof(result)}:{result}");

            return result;
        }

        private NotificationMessage BuildReminderMessage(Reminder reminderEntry)
        {
            // Server settings are read on every call, so template or sender changes take effect on
            // the next reminder sent.
            ServerSettings serverSettings = ResourceStrings.NorneniaWcfAccessor.GetUnifyServer(NorneniaWcfService).ServerSettings;
            NotificationMessage notificationMessageEntry = new NotificationMessage
            {
                DeliveryDate = reminderEntry.ReminderDate,
                SenderName = serverSettings.ReminderSenderName,
                SenderAddress = serverSettings.ReminderSenderAddress,
                Priority = reminderEntry.Priority,
                Recipients = new List<MessageRecipientById>()
            };

            // A reminder with both a group and a user gets both as recipients, but the group
            // branch below decides the template.
            if (reminderEntry.RecipientGroupId.HasValue)
            {
                notificationMessageEntry.Recipients.Add(
                    new MessageRecipientById(reminderEntry.RecipientGroupId.Value, RecipientType.Group));
            }
            if (reminderEntry.RecipientUserId.HasValue)
            {
                notificationMessageEntry.Recipients.Add(
                    new MessageRecipientById(reminderEntry.RecipientUserId.Value, RecipientType.User));
            }

            // The template is chosen in three steps: group templates if a group is set, otherwise
            // user templates; then document or folder; then German when Language equals "DE"
            // ignoring case, else English. Example: group 5, a folder, Language "de" gives
            // ReminderGroupTitleElementDE and ReminderGroupTemplateElementDE.
            if (!reminderEntry.RecipientGroupId.HasValue)
            {
                string title = string.Empty;
                string body = string.Empty;
                if (reminderEntry.IsDocument)
                {
                    if (serverSettings.Language.Equals("DE", StringComparison.InvariantCultureIgnoreCase))
                    {
                        title = serverSettings.ReminderTitleDocumentDE;
                        body = serverSettings.ReminderTemplateDocumentDE;
                    }
                    else
                    {
                        title = serverSettings.ReminderTitleDocumentEN;
                        body = serverSettings.ReminderTemplateDocumentEN;
                    }
                }
                else if (reminderEntry.IsFolder)
                {
                    if (serverSettings.Language.Equals("DE", StringComparison.InvariantCultureIgnoreCase))
                    {
                        title = serverSettings.ReminderTitleElementDE;
                        body = serverSettings.ReminderTemplateElementDE;
                    }
                    else
                    {
                        title = serverSettings.ReminderTitleElementEN;
                        body = serverSettings.ReminderTemplateElementEN;
                    }
                }
                // If the reminder is neither a document nor a folder, the title and body stay
                // empty strings.
                notificationMessageEntry.Title = title;
                notificationMessageEntry.Body = body;
            }
            else
            {
                string title = string.Empty;
                string body = string.Empty;
                if (reminderEntry.IsDocument)
                {
                    if (serverSettings.Language.Equals("DE", StringComparison.InvariantCultureIgnoreCase))
                    {
                        title = serverSettings.ReminderGroupTitleDocumentDE;
                        body = serverSettings.ReminderGroupTemplateDocumentDE;
                    }
                    else
                    {
                        title = serverSettings.ReminderGroupTitleDocumentEN;
                        body = serverSettings.ReminderGroupTemplateDocumentEN;
                    }
                }
                else if (reminderEntry.IsFolder)
                {
                    if (serverSettings.Language.Equals("DE", StringComparison.InvariantCultureIgnoreCase))
                    {
                        title = serverSettings.ReminderGroupTitleElementDE;
                        body = serverSettings.ReminderGroupTemplateElementDE;
                    }
                    else
                    {
                        title = serverSettings.ReminderGroupTitleElementEN;
                        body = serverSettings.ReminderGroupTemplateElementEN;
                    }
                }
                notificationMessageEntry.Title = title;
                notificationMessageEntry.Body = body;
            }
            return notificationMessageEntry;         
        }

        /// <summary>
        /// Each key is replaced with String.Replace, which matches ordinally, in the dictionary's
        /// enumeration order. A value that itself contains a later key would be replaced again.
        /// </summary>
        private string ReplacePlaceholders(string input, Dictionary<string, string> replacementDict)
        {
            foreach (KeyValuePair<string, string> kp in replacementDict)
            {
                // Null or empty values are skipped, so their tokens remain visible in the text.
                // For example, an empty Reason leaves the Title token unreplaced rather than
                // blanking it.
                if (!string.IsNullOrEmpty(kp.Value))
                {
                    input = input.Replace(kp.Key, kp.Value);
                }
            }
            return input;
        }

        #endregion

        #region custom web services

        public void ConvertMySiteToGlobalSite(string itemURI, string globalSiteName)
        {
        }

        private void ProcessHierarchyElement(HierarchyElement hierarchyElement)
        {
        }
        #endregion
    }
}
