using System.Runtime.Serialization;

namespace Nornenia.Unify.Common
{
    /// <summary>
    /// How a recipient gets a notification mail: as an addressee, in copy or in blind copy
    /// (part 014 UnifyWcf.svc.cs: new MessageRecipientById(id, MessageRecipientType.To); helper unify4).
    /// </summary>
    [DataContract]
    public enum MessageRecipientType
    {
        [EnumMember] To = 0,
        [EnumMember] Cc = 1,
        [EnumMember] Bcc = 2
    }
}
