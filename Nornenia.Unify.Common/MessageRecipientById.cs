using System;
using System.Runtime.Serialization;

namespace Nornenia.Unify.Common
{
    /// <summary>
    /// A recipient of a notification message given by user or group id (UnifyWcf notifications
    /// and shares; the web API's FolderTemplateDTO). Equal when id, type and message
    /// recipient type are equal, so a HashSet of them drops duplicate ids (UnifyWcf BuildNotifications).
    /// </summary>
    [Serializable]
    [DataContract]
    public partial class MessageRecipientById : IEquatable<MessageRecipientById>
    {
        public MessageRecipientById()
        {
        }

        public MessageRecipientById(int id, RecipientType type)
        {
            Id = id;
            Type = type;
        }

        /// <summary>A user recipient (Type = User) in the given field of the mail (To, Cc, Bcc).</summary>
        public MessageRecipientById(int id, MessageRecipientType recipientType)
        {
            Id = id;
            MessageType = recipientType;
        }

        [DataMember] public int Id { get; set; }
        [DataMember] public RecipientType Type { get; set; }
        [DataMember] public MessageRecipientType MessageType { get; set; }
        /// <summary>Mail address of the recipient when known (UnifyWcf drops SkipNotificationSenderEmails by it).</summary>
        [DataMember] public string Email { get; set; }

        public bool Equals(MessageRecipientById other)
        {
            return other != null && Id == other.Id && Type == other.Type && MessageType == other.MessageType;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as MessageRecipientById);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                return (Id * 397) ^ ((int)Type * 31) ^ (int)MessageType;
            }
        }

        public override string ToString()
        {
            return $"{Type}:{Id} ({MessageType})";
        }
    }
}
