/*
 * Carries a stored reminder back to callers. The constructor copies the reminder's fields,
 * including audit data and the calendar and task flags. Display names and links are left for later
 * assignment. ToString builds its readable text from two format passes joined together.
 */
using Newtonsoft.Json;

// ReSharper disable once CheckNamespace
namespace inPoint.Core.API.Reminders
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.Diagnostics;
    using inPoint.Core.API.Shared;
    using Nornenia.Unify.Common;

    [DebuggerDisplay(@"Id: {Id}, ReminderDate: {ReminderDate}, ItemUri: {ItemUri}, RecipientUserId: {RecipientUserId}, RecipientGroupId: {RecipientGroupId}")]
    public class ReminderResultDTO : ReminderDTO
    {
        public ReminderResultDTO(Reminder reminder)
        {
            // A null reminder gives an instance whose properties set here keep their default
            // values (Id 0, dates DateTime.MinValue) instead of throwing.
            if(reminder == null)
            {
                return;
            }

            // A missing ReminderID becomes 0.
            Id                  = reminder.ReminderID.GetValueOrDefault();
            CreatorId           = reminder.CreatorID;
            CreationDate        = reminder.CreationDate;
            ModifiedId          = reminder.LastModifiedUserId;
            ModifiedDate        = reminder.LastModifiedDate;
            IsCalendar          = reminder.IsCheckedCalendar;
            IsTask              = reminder.IsCheckedTask;
            IsMail              = reminder.IsCheckedMail;
            ReminderDate        = reminder.ReminderDate;
            Reason              = reminder.Reason;
            Priority            = reminder.Priority;
            ItemUri             = reminder.ItemUri;
            RecipientUserId     = reminder.RecipientUserId;
            RecipientGroupId    = reminder.RecipientGroupId;
        }

        [Required]
        public int Id { get; set; }

        [Required]
        public int CreatorId { get; set; }

        /// <summary>
        /// Not filled by the constructor; stays null unless assigned afterwards, as do
        /// ModifiedDisplayName and RecipientDisplayName.
        /// </summary>
        public string CreatorDisplayName { get; set; }

        [Required]
        public DateTime CreationDate { get; set; }

        [Required]
        public int ModifiedId { get; set; }

        public string ModifiedDisplayName { get; set; }

        [Required]
        public DateTime ModifiedDate { get; set; }

        public string RecipientDisplayName { get; set; }

        public bool? IsCalendar { get; set; }

        public bool? IsTask { get; set; }

        /// <summary>
        /// Serialized under the JSON name "$links" rather than "Links".
        /// </summary>
        [JsonProperty(PropertyName = "$links")]
        public Hateoas[] Links { get; set; }

        public override string ToString()
        {
            // Doubled braces emit literal braces, so the two joined strings read like
            // ReminderResultDTO{base, Id: 5, ..., IsTask: ...}, with the closing brace supplied by
            // the second format.
            return string.Format(
                @"{0}{{{1}, " + nameof(Id) + @": {2}, " + nameof(CreatorId) + @": {3}, " + nameof(CreationDate) + @": {4}",
                GetType().Name, base.ToString(), Id, CreatorId, CreationDate.ToStringEx()
            ) + string.Format(
                @", " + nameof(ModifiedId) + @": {0}, " + nameof(ModifiedDate) + @": {1}, " + nameof(IsCalendar) + @": {2}, " + nameof(IsTask) + @": {3}}}",
                ModifiedId, ModifiedDate.ToStringEx(), IsCalendar.ToStringEx(), IsTask.ToStringEx()
            );
        }
    }
}
