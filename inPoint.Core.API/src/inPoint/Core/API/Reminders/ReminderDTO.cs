/*
 * Abstract base for reminder data: the date, reason, priority, item URI, an optional recipient
 * user or group, and a mail flag. Validation attributes mark which fields are required. ToString
 * lists every field as a name: value pair.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using inPoint.Core.API.Shared;
using Nornenia.Unify.Common;

namespace inPoint.Core.API.Reminders {
    [DebuggerDisplay("ReminderDate: {ReminderDate}, ItemUri: {ItemUri}, RecipientUserId: {RecipientUserId}, RecipientGroupId: {RecipientGroupId}")]
    public abstract class ReminderDTO {
        [Required]
        public DateTime ReminderDate { get; set; }
        [Required]
        public string Reason { get; set; }
        [Required]
        public ReminderPriority Priority { get; set; }
        [Required]
        [ItemUriRequired]
        public string ItemUri { get; set; }
        /// <summary>
        /// Neither recipient ID is required here, so a reminder may carry a user, a group, both, or
        /// neither.
        /// </summary>
        public int? RecipientUserId { get; set; }
        public int? RecipientGroupId { get; set; }
        /// <summary>
        /// Starts as true, so an instance whose IsMail is never assigned keeps true; null is
        /// possible only when assigned explicitly.
        /// </summary>
        public bool? IsMail { get; set; } = true;

        public override string ToString() => $"{nameof(ReminderDate)}: {ReminderDate.ToStringEx()}, " +
            $"{nameof(Reason)}: {Reason.ToStringEx()}, " +
            $"{nameof(Priority)}: {Priority}, " +
            $"{nameof(ItemUri)}: {ItemUri.ToStringEx()}, " +
            $"{nameof(RecipientUserId)}: {RecipientUserId.ToStringEx()}, " +
            $"{nameof(RecipientGroupId)}: {RecipientGroupId.ToStringEx()}, " +
            $"{nameof(IsMail)}: {IsMail.ToStringEx()}";
    }
}
