/*
 * Serves the reminder operations of the UnifyWcf service: listing the active reminders of an item,
 * counting reminders, and creating or updating a single reminder. Each public method logs its
 * start and finish and converts the incoming item URI to its short form through norneniaWcf. It
 * then delegates to reminderManager and, when its try block throws, logs the exception and returns
 * a default result. The listing path sends the raw list through FillReminders, which drops
 * reminders the current user may not access and fills the display fields selected by the flags,
 * and only then applies the custom filter. A successful create or update also marks the item as
 * having a reminder.
 */
using Nornenia.API;
using Nornenia.DB; using static Nornenia.DB.DBAccess;
using Nornenia.Notification;
using Nornenia.Security; using DocumentRights = Nornenia.Security.DocumentRights;
using Nornenia.Unify.Common;
using Nornenia.Unify.CommonItemURI;
using Nornenia.Utils;
using Nornenia.WCF;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.Xml.Linq;
using workplace.AccessControlModule;
using workplace.searchenginemodule;

namespace Nornenia.Unify.WCF
{
    public partial class UnifyWcf : IUnifyWcf, IUnifyFeed
    {
        /// <summary>
        /// Returns the reminders reminderManager reports as active for the item and the current
        /// user, enriched according to fillOptions and narrowed by filter. If the lookup throws,
        /// the exception is only logged and the empty list still goes through filling and
        /// filtering.
        /// </summary>
        public List<Reminder> GetRemindersActiveForItemUri(string itemUri = null, Reminder.FillOptions fillOptions = Reminder.FillOptions.None, Reminder.CustomFilter filter = default(Reminder.CustomFilter))
        {
            log.MyInfo("[WCF Request]", "START");
            log.Debug(() => $"START : itemUri: {itemUri}, fillOptions: {fillOptions}, filter: {filter}");
            var returnList = new List<Reminder>();
            // Read outside the try block, so a user without an id raises InvalidOperationException
            // straight to the caller instead of being logged.
            int currentUserId = norneniaWcf.CurrentNorneniaUser.Id.Value;
            try
            {
                // When the created URI is null, the null-conditional passes null on to
                // reminderManager as the item argument rather than throwing.
                string wcfItemUri = norneniaWcf.CreateItemUriIfNotNull(itemUri)?.ShortUrl;
                returnList = reminderManager.GetRemindersActiveForItemUri(currentUserId, wcfItemUri);
            }
            catch (Exception e) { log.Exception(e, $"Error while invoking methode  for itemUri: {itemUri.ToStringEx()}, fillOptions: {fillOptions.ToStringEx()}, filter: {filter.ToStringEx()}"); }
            // Runs outside the try block, so exceptions from authorization or filling reach the
            // caller. The filter comes after it and therefore only sees reminders that survived
            // the access check.
            FillReminders(norneniaWcf, returnList, fillOptions);
            returnList = reminderManager.ApplyCustomFilter(filter, returnList);
            log.MyInfo("[WCF Request]", "FINISH");
            log.Debug(() => $"FINISH : returnList.Count: {returnList.Count}");
            return returnList;
        }

        /// <summary>
        /// The parameter NorneniaWCF is passed only to GetGroupIdsForUserId. Every other call in
        /// this method goes through the field norneniaWcf.
        /// </summary>
        private void FillReminders(NorneniaWCF NorneniaWCF, List<Reminder> remindersList, Reminder.FillOptions fillOptions)
        {
            // None asks for the raw list (DeleteItemDependentObjects deletes every reminder of the
            // item with it), so neither the ACL check nor any fill below runs.
            if (fillOptions == Reminder.FillOptions.None)
                return;
            // The same user object serves the access checks and, further down, the id used for the
            // active-state comparison.
            var norneniaUser = norneniaWcf.CurrentNorneniaUser;

            List<string> restrictedList = new List<string>();
            // The security manager is disposed once every distinct item URI has been checked. Each
            // approved ACL list holds a single right: READ_FOLDER for folders, USE for documents.
            using (SecurityManager securityManager = new SecurityManager())
            {
                //Load ACLs
                List<FolderAcl> folderAclsApproved = new List<FolderAcl>(1) { FolderAcl.GetFolderAcl(FolderRights.READ_FOLDER) };
                List<DocumentAcl> documentAclsApproved = new List<DocumentAcl>(1) { DocumentAcl.GetDocumentAcl(DocumentRights.USE) };

                //autorizuj jestli ma uzivatel pravo na cilovou slozku nebo pro cilovy dokument
                foreach (var itemUri in remindersList.Select(x => x.ItemUri).Distinct())
                {
                    try
                    {
                        Nornenia.API.ItemURI iuri = new Nornenia.API.ItemURI(itemUri);
                        // A URI with an Eid is checked as a document, any other URI as a folder. A
                        // failed check marks every reminder on that URI for removal.
                        if (iuri.HasEid)
                        {
                            DocumentLink document;
                            if (!securityManager.TryAuthorizeDocument(norneniaUser, iuri, documentAclsApproved, true, out document))
                            {
                                restrictedList.Add(itemUri);
                            }
                        }
                        else
                        {
                            FolderInfo folder;
                            if (!securityManager.TryAuthorizeFolder(norneniaUser, iuri, folderAclsApproved, true, out folder))
                            {
                                restrictedList.Add(itemUri);
                            }
                        }
                    }
                    catch (UnauthorizedAccessException ex)
                    {
                        // Only UnauthorizedAccessException is treated as a denial here. Any other
                        // exception leaves the loop and propagates out of FillReminders.
                        log.Exception(ex, $"Provided itemUri: {itemUri} is restricted!");
                        restrictedList.Add(itemUri);
                    }
                }
            }

            //remove restricted reminders
            if (restrictedList.Count > 0)
            {
                // Removes every reminder whose URI was denied, so all later fills work only on
                // reminders the user may access.
                var numRemoved = remindersList.RemoveAll(x => restrictedList.Contains(x.ItemUri));
            }

            // A deferred LINQ query. It is re-evaluated each time one of the blocks below
            // enumerates it, and because it is built after RemoveAll it never yields a removed
            // URI.
            var distinctItemUris = remindersList.Select(x => x.ItemUri).Distinct();
            //breadcrumb
            if (fillOptions.HasFlag(Reminder.FillOptions.Breadcrumb))
            {
                Dictionary<string, string> breadcrumbPairs = new Dictionary<string, string>();
                foreach (var itemUri in distinctItemUris)
                {
                    // The path is resolved once per distinct URI and then shared by every reminder
                    // on that URI. For example, five reminders on two items cost two resolve
                    // calls.
                    breadcrumbPairs[itemUri] = SearchEngineModule.GetServices().ResolveUriToPath(norneniaWcf.CurrentNorneniaUser, new Nornenia.API.ItemURI(itemUri), true);
                }

                foreach (var reminder in remindersList)
                {
                    // Cannot miss, because the dictionary keys come from the same filtered list
                    // being iterated.
                    reminder.Breadcrumb = breadcrumbPairs[reminder.ItemUri];
                }
            }

            //Element type
            if (fillOptions.HasFlag(Reminder.FillOptions.ElementType))
            {
                Dictionary<string, Tuple<int, int>> iuriToHierarchyPK = new Dictionary<string, Tuple<int, int>>();
                Dictionary<int, ElementType> hierarchyToType = new Dictionary<int, ElementType>();
                foreach (var itemUri in distinctItemUris)
                {
                    var iu = new Nornenia.API.ItemURI(itemUri);
                    // Convert.ToInt32 throws FormatException when the primary key string is not a
                    // single integer. Add cannot see a duplicate key, because the URIs are already
                    // distinct.
                    iuriToHierarchyPK.Add(itemUri, new Tuple<int, int>(iu.HierarchyID, Convert.ToInt32(iu.PrimaryKeysAsString)));
                }
                List<ElementIdWithType> elements;
                using (var dbConnection = configuration.DbConnection)
                {
                    // All hierarchy and primary-key pairs are resolved in one database call. The
                    // connection is disposed before the results are matched to reminders.
                    elements = dataAccess.GetElementTypesFromElementIds(dbConnection, null, iuriToHierarchyPK.Values.ToList());
                }
                foreach (var element in elements)
                {
                    hierarchyToType.Add(element.Id, element.Type);
                }

                foreach (var reminder in remindersList)
                {
                    var iuri = iuriToHierarchyPK[reminder.ItemUri];
                    // The match is made on the hierarchy id (Item1) and the element primary key
                    // (Item2). The hierarchyToType dictionary is filled but not read here.
                    var element = elements.FirstOrDefault(x => x.HierarchyId == iuri.Item1 && x.Id == iuri.Item2);
                    // A reminder with no matching element keeps whatever ElementType it already
                    // had.
                    if (element != null)
                        reminder.ElementType = element.Type;
                }
            }

            //Hierarchy site type
            if (fillOptions.HasFlag(Reminder.FillOptions.HierarchySiteType))
            {
                Dictionary<string, int> hierarchyToItemUri = new Dictionary<string, int>();
                Dictionary<int, HierarchySiteType> hierarchyToType = new Dictionary<int, HierarchySiteType>();
                foreach (var itemUri in distinctItemUris)
                {
                    var iu = new Nornenia.API.ItemURI(itemUri);
                    hierarchyToItemUri.Add(itemUri, iu.HierarchyID);
                }
                // The site type is fetched once per distinct hierarchy id. For example, URIs in
                // hierarchies 4, 4 and 7 lead to two GetSiteTypeById calls.
                foreach (var hierarchyId in hierarchyToItemUri.Values.Distinct())
                {
                    hierarchyToType.Add(hierarchyId, Extensions.GetSiteTypeById(norneniaWcf, hierarchyId));
                }
                foreach (var reminder in remindersList)
                {
                    // A two-step lookup: item URI to hierarchy id, then hierarchy id to site type.
                    // Every reminder's URI is present in both maps.
                    reminder.SiteType = hierarchyToType[hierarchyToItemUri[reminder.ItemUri]];
                }
            }

            //active state for the current user and his groups
            if (fillOptions.HasFlag(Reminder.FillOptions.IsActiveForCurrentUser))
            {
                int currentUserId = norneniaUser.Id.Value;
                var groupIds = ReminderManager.GetGroupIdsForUserId(NorneniaWCF, currentUserId);
                remindersList.Where(x => x.RecipientUserId.HasValue).ToList().ForEach(x => x.IsActiveForCurrentUser = x.RecipientUserId.Value == currentUserId);
                // Runs after the user-recipient pass, so a reminder with both a user and a group
                // recipient ends up with the group result. For example, user 5 who is not in group
                // 9 gets false for a reminder addressed to user 5 and group 9. Reminders with
                // neither recipient keep their previous value.
                remindersList.Where(x => x.RecipientGroupId.HasValue).ToList().ForEach(x => x.IsActiveForCurrentUser = groupIds.Contains(x.RecipientGroupId.Value));
            }

            //fills displayNames for users
            if (fillOptions.HasFlag(Reminder.FillOptions.RecipientDisplayName))
            {
                var recipientUserIds = remindersList.Where(x => x.RecipientUserId.HasValue).Select(x => x.RecipientUserId.Value).Distinct();
                var recipientGroupIds = remindersList.Where(x => x.RecipientGroupId.HasValue).Select(x => x.RecipientGroupId.Value).Distinct();

                Dictionary<int, string> userNames = new Dictionary<int, string>();
                Dictionary<int, string> groupNames = new Dictionary<int, string>();

                foreach (var recipientUserId in recipientUserIds)
                {
                    UserInfo ui = norneniaWcf.UserGetById(recipientUserId);
                    // A user the lookup cannot find is shown as a placeholder. For example, id 42
                    // becomes "DELETED (42)".
                    userNames.Add(recipientUserId, ui == null ? $"DELETED ({recipientUserId})" : ui.DisplayName);
                }
                foreach (var recipientGroupId in recipientGroupIds)
                {
                    GroupInfo gi = norneniaWcf.GroupGetById(recipientGroupId);
                    groupNames.Add(recipientGroupId, gi == null ? $"DELETED ({recipientGroupId})" : gi.DisplayName);
                }
                foreach (var reminder in remindersList)
                {
                    if (reminder.RecipientGroupId.HasValue)
                    {
                        reminder.RecipientDisplayName = groupNames[reminder.RecipientGroupId.Value];
                    }
                    // Assigned after the group name, so when both recipients are set, the user's
                    // display name wins.
                    if (reminder.RecipientUserId.HasValue)
                    {
                        reminder.RecipientDisplayName = userNames[reminder.RecipientUserId.Value];
                    }
                }
            }

            //fills displayNames for LastModifiedUserDisplayName
            if (fillOptions.HasFlag(Reminder.FillOptions.LastModifiedUserDisplayName))
            {
                // Each distinct modifier id is looked up once. Missing users get the same DELETED
                // placeholder as recipients.
                var lastModifiedUserId = remindersList.Select(x => x.LastModifiedUserId).Distinct();

                Dictionary<int, string> modifiedUserNames = new Dictionary<int, string>();

                foreach (var modifUserId in lastModifiedUserId)
                {
                    UserInfo ui = norneniaWcf.UserGetById(modifUserId);
                    modifiedUserNames.Add(modifUserId, ui == null ? $"DELETED ({modifUserId})" : ui.DisplayName);
                }
                foreach (var reminder in remindersList)
                {
                    reminder.LastModifiedUserDisplayName = modifiedUserNames[reminder.LastModifiedUserId];
                }
            }

            //fills displayNames for CreatorUserDisplayName
            if (fillOptions.HasFlag(Reminder.FillOptions.CreatorUserDisplayName))
            {
                // Creator names are resolved the same way: one lookup per distinct CreatorID,
                // shared by all reminders with that creator.
                var creatorUserIds = remindersList.Select(x => x.CreatorID).Distinct();

                Dictionary<int, string> creatorUserNames = new Dictionary<int, string>();

                foreach (var recipientUserId in creatorUserIds)
                {
                    UserInfo ui = norneniaWcf.UserGetById(recipientUserId);
                    creatorUserNames.Add(recipientUserId, ui == null ? $"DELETED ({recipientUserId})" : ui.DisplayName);
                }
                foreach (var reminder in remindersList)
                {
                    reminder.CreatorUserDisplayName = creatorUserNames[reminder.CreatorID];
                }
            }
        }

        /// <summary>
        /// Gets the count of remaining remiders to process
        /// </summary>
        /// <param name="creatorId">ID of user that created the reminder</param>
        /// <param name="recipientUserId">ID of user that needs to be reminded</param>
        /// <param name="recipientGroupId">ID of group that needs to be reminded</param>
        /// <param name="reminderDateFrom">Start of the date range to check</param>
        /// <param name="itemURI">ItemURI of the object to check for</param>
        /// <param name="itemIncludeSubtree">True when including whole subtree</param>
        /// <returns>Count of remaining reminders</returns>
        public int GetRemindersCount(int? creatorId = null, int? recipientUserId = null, int? recipientGroupId = null, DateTime? reminderDateFrom = null, string itemURI = null, bool itemIncludeSubtree = false)
        {
            log.MyInfo("[WCF Request]", "START");
            log.Debug(() => $"START : creatorId: {creatorId}, recipientUserId: {recipientUserId}, recipientGroupId: {recipientGroupId}, reminderDateFrom: {reminderDateFrom}, itemURI: {itemURI}, itemIncludeSubtree: {itemIncludeSubtree}");
            // Stays -1 when URI conversion or counting throws, so -1 tells the caller the count
            // failed rather than that there are no reminders.
            int returnValue = -1;
            try
            {
                // Overwrites the parameter with the short form, so the catch message logs the
                // converted URI once conversion has succeeded.
                itemURI = norneniaWcf.CreateItemUri(itemURI).ShortUrl;
                returnValue = reminderManager.GetRemindersCount(norneniaWcf, creatorId, recipientUserId, recipientGroupId, reminderDateFrom, itemURI, itemIncludeSubtree);
            }
            catch (Exception e) { log.Exception(e, $"Error while invoking methode with creatorId: {creatorId.ToStringEx()}, recipientUserId: {recipientUserId.ToStringEx()}, recipientGroupId: {recipientGroupId.ToStringEx()}, reminderDateFrom: {reminderDateFrom.ToStringEx()}, itemURI: {itemURI.ToStringEx()}, itemIncludeSubtree: {itemIncludeSubtree}"); }
            log.MyInfo("[WCF Request]", "FINISH");
            log.Debug(() => $"FINISH : returnValue: {returnValue}");
            return returnValue;
        }

        public int CreateUpdateReminder(Reminder toCreateUpdate)
        {
            log.MyInfo("[WCF Request]", "START");
            log.Debug(() => $"START : toCreateUpdate: {toCreateUpdate}");
            int returnValue = -1;
            try
            {
                // Writes the short URI back into the caller's reminder object, and SetItemStatuses
                // below receives that same short form.
                toCreateUpdate.ItemUri = norneniaWcf.CreateItemUri(toCreateUpdate.ItemUri).ShortUrl;
                returnValue = reminderManager.CreateUpdateReminder(norneniaWcf, toCreateUpdate);
            }
            catch (Exception e) { log.Exception(e, $"Error while invoking methode for input: {toCreateUpdate.ToStringEx()}"); }
            // Only a positive result from reminderManager sets the ReminderExist status. A caught
            // failure leaves -1, and the item status is not touched.
            if (returnValue > 0)
            {
                SetItemStatuses(toCreateUpdate.ItemUri, ItemStatuses.ReminderExist, true);
            }
            log.MyInfo("[WCF Request]", "FINISH");
            log.Debug(() => $"FINISH : returnValue: {returnValue}");
            return returnValue;
        }
    }
}
