using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Nornenia.Unify.Common
{
    /// <summary>
    /// A reminder on a folder or document (item uri) for a recipient user or group, as stored in the
    /// reminder table, plus the display values the reminder queries fill on request
    /// (<see cref="FillOptions"/>).
    /// </summary>
    [Serializable]
    [DataContract]
    public partial class Reminder
    {
        /// <summary>What a reminder query fills besides the stored columns (flags).</summary>
        [Flags]
        [DataContract]
        public enum FillOptions
        {
            [EnumMember] None = 0,
            [EnumMember] ItemUri = 0x1,
            [EnumMember] Breadcrumb = 0x2,
            [EnumMember] ElementType = 0x4,
            [EnumMember] HierarchySiteType = 0x8,
            [EnumMember] IsActiveForCurrentUser = 0x10,
            [EnumMember] RecipientDisplayName = 0x20,
            [EnumMember] CreatorUserDisplayName = 0x40,
            [EnumMember] LastModifiedUserDisplayName = 0x80,
            /// <summary>Display names and active state of the recipients.</summary>
            [EnumMember] Recipients = RecipientDisplayName | IsActiveForCurrentUser,
            [EnumMember] RecipientDetails = RecipientDisplayName,
            [EnumMember] CreatorDetails = CreatorUserDisplayName,
            [EnumMember] LastModifiedDetails = LastModifiedUserDisplayName,
            /// <summary>Everything a list of reminders usually shows.</summary>
            [EnumMember] CommonProperties = ItemUri | Breadcrumb | ElementType | HierarchySiteType | Recipients | CreatorUserDisplayName | LastModifiedUserDisplayName,
        }

        /// <summary>Subsets of a reminder list (see <see cref="GetCustomFilter"/>).</summary>
        [DataContract]
        public enum CustomFilter
        {
            /// <summary>The list as it is.</summary>
            [EnumMember] None = 0,
            /// <summary>
            /// Reminders the current user received and did not write himself: active for the user
            /// (<see cref="ActiveForCurrentUser"/>, so the query must fill IsActiveForCurrentUser) and,
            /// for a reminder to a user, with a creator other than that user.
            /// </summary>
            [EnumMember] ReceivedOnly = 1,
        }

        /// <summary>Id of the stored reminder; null for a reminder not saved yet.</summary>
        [DataMember] public int? ReminderID { get; set; }
        [DataMember] public int CreatorID { get; set; }
        [DataMember] public DateTime CreationDate { get; set; }
        [DataMember] public DateTime ReminderDate { get; set; }
        [DataMember] public string Reason { get; set; }
        [DataMember] public ReminderPriority Priority { get; set; }
        [DataMember] public bool IsCheckedMail { get; set; }
        [DataMember] public bool IsCheckedTask { get; set; }
        [DataMember] public bool IsCheckedCalendar { get; set; }
        [DataMember] public string OutlookTaskID { get; set; }
        [DataMember] public string OutlookCalendarEntryID { get; set; }
        [DataMember] public Guid? NotificationMessageID { get; set; }
        [DataMember] public DateTime LastModifiedDate { get; set; }
        [DataMember] public int LastModifiedUserId { get; set; }
        [DataMember] public string ItemUri { get; set; }
        [DataMember] public int? RecipientUserId { get; set; }
        [DataMember] public int? RecipientGroupId { get; set; }

        [DataMember] public string Breadcrumb { get; set; }
        [DataMember] public ElementType ElementType { get; set; }
        [DataMember] public HierarchySiteType? SiteType { get; set; }
        [DataMember] public bool ActiveForCurrentUser { get; set; }
        [DataMember] public string RecipientDisplayName { get; set; }
        [DataMember] public string CreatorUserDisplayName { get; set; }
        [DataMember] public string LastModifiedUserDisplayName { get; set; }

        /// <summary>Same as <see cref="ActiveForCurrentUser"/>.</summary>
        [IgnoreDataMember]
        public bool IsActiveForCurrentUser { get => ActiveForCurrentUser; set => ActiveForCurrentUser = value; }

        /// <summary>True when the item uri names a document (it carries an "eid" or "eidLink" part).</summary>
        [IgnoreDataMember]
        public bool IsDocument
        {
            get
            {
                if (string.IsNullOrEmpty(ItemUri))
                    return false;
                return ItemUri.Split('@').Skip(1).Any(p =>
                    p.StartsWith("eid=", StringComparison.OrdinalIgnoreCase) || p.StartsWith("eidLink=", StringComparison.OrdinalIgnoreCase));
            }
        }

        /// <summary>True when the reminder is on a folder (an item uri without a document).</summary>
        [IgnoreDataMember]
        public bool IsFolder => !string.IsNullOrEmpty(ItemUri) && !IsDocument;

        /// <summary>True when the reminder belongs to an element (folder) rather than to a document.</summary>
        [IgnoreDataMember]
        public bool IsPendingForElement => IsFolder;

        /// <summary>The function that makes the subset of a reminder list for a filter (None: the list itself).</summary>
        public static Func<List<Reminder>, List<Reminder>> GetCustomFilter(CustomFilter filter)
        {
            switch (filter)
            {
                case CustomFilter.ReceivedOnly:
                    return reminders => reminders == null ? null : reminders.Where(r => r.ActiveForCurrentUser
                        && (!r.RecipientUserId.HasValue || r.RecipientUserId.Value != r.CreatorID)).ToList();
                default:
                    return reminders => reminders;
            }
        }

        public override string ToString()
        {
            return string.Format("Reminder ID: {0}, ItemUri: {1}, Date: {2:o}, Creator: {3}, RecipientUser: {4}, RecipientGroup: {5}",
                ReminderID, ItemUri, ReminderDate, CreatorID, RecipientUserId, RecipientGroupId);
        }
    }
}
