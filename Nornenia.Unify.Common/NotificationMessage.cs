using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Nornenia.Unify.Common
{
    /// <summary>
    /// A notification mail to users and groups given by id (UnifyWcf
    /// CreateNotificationMessageRecipientsById / reminders, UnifyWcf share notifications).
    /// Sent through INorneniaWCF.NotificationSendEmailsByIdAsHtml with source <see cref="All"/>.
    /// </summary>
    [Serializable]
    [DataContract]
    public partial class NotificationMessage
    {
        /// <summary>The notification source the Unify service sends its mails under.</summary>
        public const string All = "All";

        public NotificationMessage()
        {
            Recipients = new List<MessageRecipientById>();
            Priority = ReminderPriority.Normal;
            DeliveryDate = DateTime.Now;
        }

        [DataMember] public string SenderName { get; set; }
        [DataMember] public string SenderAddress { get; set; }
        [DataMember] public List<MessageRecipientById> Recipients { get; set; }
        [DataMember] public string Title { get; set; }
        [DataMember] public string Body { get; set; }
        [DataMember] public ReminderPriority Priority { get; set; }
        [DataMember] public DateTime DeliveryDate { get; set; }

        public override string ToString()
        {
            string recipients = Recipients == null ? string.Empty : string.Join(",", Recipients.Select(r => r?.ToString()));
            return $"Title: {Title}, Sender: {SenderName} <{SenderAddress}>, Recipients: [{recipients}], Priority: {Priority}, Delivery: {DeliveryDate:o}";
        }
    }
}
