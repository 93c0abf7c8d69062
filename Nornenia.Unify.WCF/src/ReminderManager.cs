using Nornenia.API;
using Nornenia.DB;
using Nornenia.DB; using static Nornenia.DB.DBAccess;
using Nornenia.WCF;
using System;
using System.Collections.Generic;
using System.Linq;
using Nornenia.Security;
using DocumentRights = Nornenia.Security.DocumentRights;
using logger = log4net.ILog;
using Nornenia.Unify.Common;
using Nornenia.Unify.CommonItemURI;
using System.Collections;
using Ixvavik.Auditing;
using Action = Ixvavik.Auditing.Action;

namespace Nornenia.Unify.WCF
{
    /// <summary>
    /// Business logica layer between DB access layer and upper layer(s) such as the one that operates WCF
    /// </summary>
    public class ReminderManager
    {
        private static readonly logger Log = log4net.LogManager.GetLogger("InfoLogger");

        private UnifyWcfConfiguration config;
        private readonly PermissionManager permissionMngr;

        public ReminderManager(UnifyWcfConfiguration config, PermissionManager permissionMngr)
        {
            this.permissionMngr = permissionMngr;
            this.config = config;
        }

        /// <summary>
        /// Creates or updates reminder into database.
        /// </summary>
        /// <param name="norneniaWCF">Service context of the current user.</param>
        /// <param name="toCreateUpdate">Reminder to create (when it has no ReminderID) or to update.</param>
        /// <returns>
        /// Result of the insert or update in the database.
        /// Negative value (-1) if the current user is not allowed to create reminders on the item.
        /// </returns>
        public int CreateUpdateReminder(NorneniaWCF norneniaWCF, Unify.Common.Reminder toCreateUpdate)
        {

            // The current user's id is dereferenced with .Value, so a context whose user has no Id
            // throws here before any rights check.
            int currUserId = norneniaWCF.CurrentNorneniaUser.Id.Value;

            // The caller's object is stamped with the current user even when the rights check
            // below rejects the request and -1 is returned.
            toCreateUpdate.LastModifiedUserId = currUserId;

            int result = 0;

            //Check if user has permission to ReporitiesPermission.CreateOwnReminders permission on this item(s)
            bool isOK = false;

            // An update is allowed without further checks when the current user created the stored
            // reminder and keeps it on the same item. Otherwise the user needs CreateOwnReminders on the
            // stored item and also, below, on the item the reminder is being set to. If no stored
            // row exists, only the new item is checked.
            if (toCreateUpdate.ReminderID.HasValue)
            {
                Unify.Common.Reminder stored;
                using (NorneniaDBConnection _db = this.config.DbConnection)
                {
                    stored = DataAccess.GetReminderByID(_db, null, toCreateUpdate.ReminderID.Value);
                }
                // The creator shortcut compares against the stored CreatorID, not the one sent in
                // the request.
                if (stored != null && stored.CreatorID == currUserId) isOK = Equals(stored.ItemURI, toCreateUpdate.ItemURI);
                else if (stored != null && !CheckRight_CreateOwnReminders(norneniaWCF, stored.ItemURI)) return -1;
            }
            // This also covers creation. A new reminder always needs the right on its target item,
            // whoever is named as creator.
            if (!isOK) isOK = CheckRight_CreateOwnReminders(norneniaWCF, toCreateUpdate.ItemURI);
            if (!isOK) return -1;

            if (!toCreateUpdate.ReminderID.HasValue)
            {
                // A CreatorID of 0 on create is replaced by the current user. An explicit non-zero
                // creator is kept as sent.
                if (toCreateUpdate.CreatorID == 0) toCreateUpdate.CreatorID = currUserId;

                using (NorneniaDBConnection _db = this.config.DbConnection)
                {
                    // Captured before the insert so the audit entry records the reminder as
                    // submitted.
                    string reminderString = toCreateUpdate.ToString();
                    try
                    {
                        // The insert's return value becomes both the method result and the audited
                        // object id.
                        result = DataAccess.InsertReminder(_db, null, toCreateUpdate);
                        Ixvavik.Auditing.DBAuditModule.Write(currUserId, AuditSource.UnifyReminder, Action.Create, (result.ToString() ?? ""), "CreateUpdateReminder", reminderString);
                    }
                    catch (Exception exc)
                    {
                        Log.Exception(exc, $"CreateUpdateReminder: Failed to CREATE Reminder for ReminderID={toCreateUpdate.ReminderID} [{toCreateUpdate.ToStringEx()}]");
                        // The audit entry is written on failure as well, with result still 0,
                        // because the insert did not complete.
                        Ixvavik.Auditing.DBAuditModule.Write(currUserId, AuditSource.UnifyReminder, Action.Create, (result.ToString() ?? ""), "CreateUpdateReminder", reminderString);
                        throw exc;
                    }
                }
            }
            else
            {
                using (NorneniaDBConnection _db = this.config.DbConnection)
                {
                    string reminderString = toCreateUpdate.ToString();
                    try
                    {
                        // On update, CreatorID is passed through unchanged from the request.
                        result = DataAccess.UpdateReminder(_db, null, toCreateUpdate);
                        Ixvavik.Auditing.DBAuditModule.Write(currUserId, AuditSource.UnifyReminder, Action.Update, (result.ToString() ?? ""), "CreateUpdateReminder", reminderString);
                    }
                    catch (Exception exc)
                    {
                        Log.Exception(exc, $"CreateUpdateReminder: Failed to UPDATE Reminder for ReminderID={toCreateUpdate.ReminderID} [{toCreateUpdate.ToStringEx()}]");
                        // The failure is audited the same way as a successful update, with result
                        // still 0, and the exception is then rethrown.
                        Ixvavik.Auditing.DBAuditModule.Write(currUserId, AuditSource.UnifyReminder, Action.Update, (result.ToString() ?? ""), "CreateUpdateReminder", reminderString);
                        throw exc;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Deletes Reminder in the database for given "ReminderID" key
        /// </summary>
        /// <param name="norneniaWCF">Service context of the current user.</param>
        /// <param name="reminderID">The ReminderID of the reminder.</param>
        /// <param name="reminder">The reminder itself (if null, it is loaded from the database).</param>
        public void DeleteReminder(NorneniaWCF norneniaWCF, int reminderID, Unify.Common.Reminder reminder = null)
        {
            using (NorneniaDBConnection _db = this.config.DbConnection)
            {
                // When a reminder is supplied, it is used for the rights check and the audit text,
                // while the row removed is always the one keyed by reminderID.
                if (reminder == null) reminder = DataAccess.GetReminderByID(_db, null, reminderID);
                int currUserId = norneniaWCF.CurrentNorneniaUser.Id.Value;

                bool isOK = false;
                // The creator may always delete. Anyone else needs CreateOwnReminders on the
                // reminder's item.
                if (reminder.CreatorID == currUserId) isOK = true;
                if (!isOK) isOK = CheckRight_CreateOwnReminders(norneniaWCF, reminder.ItemURI);

                // Raised before any database change, so nothing is deleted or audited on refusal.
                if (!isOK) throw new UnauthorizedAccessException($"DeleteReminder: Unauthorized access to delete <user:{currUserId}> <reminderId:{reminderID}>");

                string reminderString = reminder.ToString();
                try
                {
                    DataAccess.DeleteReminder(_db, null, reminderID);
                    // The audit uses reminderID as the object id because deletion returns no new
                    // key.
                    Ixvavik.Auditing.DBAuditModule.Write(currUserId, AuditSource.UnifyReminder, Action.Delete, (reminderID.ToString() ?? ""), "DeleteReminder", reminderString);
                }
                catch (Exception exc)
                {
                    Log.Exception(exc, $"DeleteReminder: Failed to DELETE Reminder for ReminderID={reminder.ReminderID} [{reminder.ToStringEx()}]");
                    // The failed delete is still audited, then the exception is rethrown to the
                    // caller.
                    Ixvavik.Auditing.DBAuditModule.Write(currUserId, AuditSource.UnifyReminder, Action.Delete, (reminderID.ToString() ?? ""), "DeleteReminder", reminderString);
                    throw exc;
                }
            }
        }

        /// <summary>
        /// Deletes Reminder in the database for given "ReminderID" key without checking the rights of the current user
        /// </summary>
        /// <param name="norneniaWCF">Service context of the current user.</param>
        /// <param name="reminderID">The ReminderID of the reminder.</param>
        public void DeleteReminderAdmin(NorneniaWCF norneniaWCF, int reminderID)
        {
            using (NorneniaDBConnection _db = this.config.DbConnection)
            {
                // The reminder is loaded only for the audit text. No rights are checked in this
                // method, so callers must restrict access themselves.
                Unify.Common.Reminder reminder = DataAccess.GetReminderByID(_db, null, reminderID);
                int currUserId = norneniaWCF.CurrentNorneniaUser.Id.Value;

                string reminderString = reminder.ToString();
                try
                {
                    int x = DataAccess.DeleteReminder(_db, null, reminderID);
                    // The audit entry uses the same "DeleteReminder" label as the rights-checked
                    // delete.
                    Ixvavik.Auditing.DBAuditModule.Write(currUserId, AuditSource.UnifyReminder, Action.Delete, (reminderID.ToString() ?? ""), "DeleteReminder", reminderString);
                }
                catch (Exception exc)
                {
                    Log.Exception(exc, $"DeleteReminder: Failed to DELETE Reminder for ReminderID={reminder.ReminderID} [{reminder.ToStringEx()}]");
                    Ixvavik.Auditing.DBAuditModule.Write(currUserId, AuditSource.UnifyReminder, Action.Delete, (reminderID.ToString() ?? ""), "DeleteReminder", reminderString);
                    throw exc;
                }
            }
        }

        /// <summary>
        /// Checks the CreateOwnReminders right on an item. An item with an EID is checked against
        /// document rights, and any other item against folder rights.
        /// </summary>
        private bool CheckRight_CreateOwnReminders(NorneniaWCF norneniaWCF, ItemURI itemURI)
        {
            bool isOK;
            if (itemURI.HasEid)
                isOK = norneniaWCF.IsDocumentOperationAllowed(null, DocumentRights.CreateOwnReminders, itemURI, new List<Nornenia.API.NameValue>());
            else
                isOK = norneniaWCF.IsItemOperationAllowed(null, FolderRights.CreateOwnReminders, itemURI, new List<Nornenia.API.NameValue>());
            return isOK;
        }
        #region filter


        /// <summary>
        /// This is special Custom Filter for Reminders in /User/Reminders
        /// It does
        /// create a subset of reminders that
        /// where user is a recipient user directly and user is not the creator
        /// or
        /// user belongs to the group recipient and user is not creator
        /// </summary>
        /// <param name="filter">The custom filter to apply.</param>
        /// <param name="reminders">The reminders to filter.</param>
        /// <returns></returns>
        public List<Unify.Common.Reminder> ApplyCustomFilter(Unify.Common.Reminder.CustomFilter filter, List<Unify.Common.Reminder> reminders)
        {
            // None returns the same list instance unfiltered, so callers must not assume a copy.
            if (filter == Common.Reminder.CustomFilter.None) return reminders;

            // The filter delegate comes from the Reminder type, so the subset rule lives there.
            var cfg = Unify.Common.Reminder.GetCustomFilter(filter);
            return cfg(reminders);
        }

        #endregion

        /// <summary>
        /// Fetches reminder from the database for given "ReminderID" key
        /// </summary>
        /// <param name="reminderId">The ReminderID of the reminder.</param>
        /// <returns>
        /// If the reminder is found, it is returned. Otherwise it returns null
        /// </returns>
        public Unify.Common.Reminder GetReminderById(int reminderId)
        {
            Unify.Common.Reminder result = null;
            using (var _db = config.DbConnection)
            {
                // Database errors are logged and swallowed, so callers get null both for a missing
                // reminder and for a failed read.
                try
                {
                    result = DataAccess.GetReminderByID(_db, null, reminderId);
                }
                catch (Exception exc)
                {
                    Log.Exception(exc, $"GetReminderById: Failed to get reminder for [{reminderId}]");
                }
            }
            return result;
        }


        /// <summary>
        /// Get Reminders from the database.
        /// </summary>
        /// <param name="norneniaWCF">User pameters.</param>
        /// <param name="creatorId">Must match Creator Id of the remninder. If:
        /// - null - this filter is not applied
        /// - 0 means "created by system"</param>
        /// <param name="recipientUserId">Users which should get notification. (If null user is not considered.)</param>
        /// <param name="recipientGroupId"> Groups which should get notification (If null group is not considered.)</param>
        /// <param name="itemURI">has to resolve to document / folder URI. If:
        /// - null - this filter is not applied
        /// - ItemURI that matches Reminder's ItemURI, this includes ItemURI with EID if recursive search is enabled.</param>
        /// <param name="reminderDateFrom">filter by date or doc time. If:
        /// - null - this filter is not applied
        /// - DateTime that matches Reminder's ReminderTime, this includes ReminderTime after reminderDateFrom</param>
        /// <param name="itemIncludeSubtree">This is filter parameter. If set to true, verification for itemURI is recursive - starting from goven item all of its descendants are acceptable.
        /// If false only item from itemURI is considered.</param>
        /// <returns>List of Reminders of the user that match the given filter criteria.</returns>
        public List<Unify.Common.Reminder> GetReminders(NorneniaWCF norneniaWCF, int? creatorId = null, int? recipientUserId = null, int? recipientGroupId = null, DateTime? reminderDateFrom = null, string itemURI = null, bool itemIncludeSubtree = false)
        {
            List<Unify.Common.Reminder> reminders = null;
            List<int> groupList = null;
            // Given a recipient user, that user's groups are resolved so that reminders addressed
            // to those groups are also matched. With no recipient user, the group list stays null.
            if (recipientUserId != null) groupList = GetGroupIdsForUserId(norneniaWCF, recipientUserId.Value);

            using (var _db = config.DbConnection)
            {
                reminders = DataAccess.GetReminders(_db, null, creatorId, recipientUserId, groupList, recipientGroupId
                    , reminderDateFrom
                    , itemURI, itemIncludeSubtree);
            }
            return reminders;
        }

        /// <summary>
        /// Unlike the other queries, this one takes a plain user id and resolves no group
        /// memberships here.
        /// </summary>
        public List<Unify.Common.Reminder> GetRemindersActiveForItemUri(int userId, string itemUri = null)
        {
            List<Unify.Common.Reminder> reminders = null;
            using (var _db = config.DbConnection)
            {
                reminders = DataAccess.GetRemindersActiveForItemUri(_db, null, userId, itemUri, null);
            }
            return reminders;
        }

        /// <summary>
        /// Get total count of Reminders from the database.
        /// </summary>
        /// <param name="norneniaWCF">User pameters.</param>
        /// <param name="creatorId">Must match Creator Id of the remninder. If:
        /// - null - this filter is not applied
        /// - 0 means "created by system"</param>
        /// <param name="recipientUserId">Users which should get notification. (If null user is not considered.)</param>
        /// <param name="recipientGroupId"> Groups which should get notification (If null group is not considered.)</param>
        /// <param name="itemURI">has to resolve to document / folder URI. If:
        /// - null - this filter is not applied
        /// - ItemURI that matches Reminder's ItemURI, this includes ItemURI with EID if recursive search is enabled.</param>
        /// <param name="reminderDateFrom">filter by date or doc time. If:
        /// - null - this filter is not applied
        /// - DateTime that matches Reminder's ReminderTime, this includes ReminderTime after reminderDateFrom</param>
        /// <param name="itemIncludeSubtree">This is filter parameter. If set to true, verification for itemURI is recursive - starting from goven item all of its descendants are acceptable.
        /// If false only item from itemURI is considered.</param>
        /// <returns>Count of Reminders of the user that match the given filter criteria.</returns>
        public int GetRemindersCount(NorneniaWCF norneniaWCF, int? creatorId = null, int? recipientUserId = null, int? recipientGroupId = null, DateTime? reminderDateFrom = null, string itemURI = null, bool itemIncludeSubtree = false)
        {
            int reminders = -1;
            List<int> groupList = null;
            // Group resolution matches GetReminders, so the count covers the same rows the list
            // would return.
            if (recipientUserId != null) groupList = GetGroupIdsForUserId(norneniaWCF, recipientUserId.Value);

            using (var _db = config.DbConnection)
            {
                reminders = DataAccess.GetRemindersCount(_db, null, creatorId, recipientUserId, groupList, recipientGroupId
                    , reminderDateFrom
                    , itemURI, itemIncludeSubtree);
            }
            return reminders;
        }

        /// <summary>
        /// This is the multi-item form of GetRemindersCount. The result is keyed by item URI
        /// string.
        /// </summary>
        public Dictionary<string, int> GetRemindersCounts(NorneniaWCF norneniaWCF, int? creatorId = null, int? recipientUserId = null, int? recipientGroupId = null, DateTime? reminderDateFrom = null, IEnumerable<string> itemURI = null, bool itemIncludeSubtree = false)
        {
            Dictionary<string, int> reminders = null;
            List<int> groupList = null;
            if (recipientUserId != null) groupList = GetGroupIdsForUserId(norneniaWCF, recipientUserId.Value);

            using (var _db = config.DbConnection)
            {
                reminders = DataAccess.GetRemindersCount(_db, null, creatorId, recipientUserId, groupList, recipientGroupId
                    , reminderDateFrom
                    , itemURI, itemIncludeSubtree);
            }
            return reminders;
        }

        public int GetRemindersCountActiveForUser(NorneniaWCF norneniaWCF, int UserId, string itemURI)
        {
            // Only recipient and item filters are set. creatorId and reminderDateFrom stay null,
            // so they are not applied.
            return GetRemindersCount(norneniaWCF, recipientUserId: UserId, itemURI: itemURI);
        }

        public Dictionary<string, int> GetRemindersCountsActiveForUser(NorneniaWCF norneniaWCF, int UserId, IEnumerable<string> itemURI)
        {
            return GetRemindersCounts(norneniaWCF, recipientUserId: UserId, itemURI: itemURI);
        }

        public bool GetReminderExistsActiveForUser(NorneniaWCF norneniaWCF, int UserId, string itemURI)
        {
            // Existence means a count of at least one for this exact item. Subtree search is off
            // here, which is also the default.
            return GetRemindersCount(norneniaWCF, recipientUserId: UserId, itemURI: itemURI, itemIncludeSubtree: false) > 0;
        }

        public Dictionary<string, bool> GetRemindersExistsActiveForUser(NorneniaWCF norneniaWCF, int UserId, IEnumerable<string> itemURI)
        {
            var tmp = GetRemindersCounts(norneniaWCF, recipientUserId: UserId, itemURI: itemURI);
            Dictionary<string, bool> res = new Dictionary<string, bool>();
            // The result has keys only for the URIs present in the counts dictionary. For example,
            // a count of 0 maps to false and a count of 3 maps to true.
            foreach (var item in tmp)
            {
                res.Add(item.Key, item.Value > 0);
            }
            return res;
        }

        #region users

        /// <summary>
        /// Gets list of groups where the given user is member
        /// </summary>
        /// <param name="norneniaWCF">User pameters.</param>
        /// <param name="userId">Id of the user.</param>
        /// <returns>
        /// List of groups.
        /// </returns>
        public static List<int> GetGroupIdsForUserId(NorneniaWCF norneniaWCF, int userId)
        {
            // Queries every group that contains the user. One call is made per query method that
            // is given a recipient user.
            List<int> groups = norneniaWCF.UserAdminSearchGroupByContains(new List<int>() { userId }); //this selects all groups where the given user is member
            return groups;
        }

        #endregion

    }
}
