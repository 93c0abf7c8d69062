using System.Runtime.Serialization;

namespace Nornenia.Unify.Common
{
    /// <summary>
    /// How a recipient gets a notification mail: as an addressee, in copy or in blind copy
    /// (UnifyWcf: new MessageRecipientById(id, MessageRecipientType.To)).
    /// </summary>
    [DataContract]
    public enum MessageRecipientType
    {
        [EnumMember] To = 0,
        [EnumMember] Cc = 1,
        [EnumMember] Bcc = 2
    }
}
