using System.Runtime.Serialization;

namespace Nornenia.Unify.Common
{
    /// <summary>
    /// Whether a notification recipient id is a user or a group (part 014 UnifyWcf.15.cs maps it onto
    /// Ixvavik.Notification.RecipientType; 008 FolderTemplateDTO; helper unify6).
    /// </summary>
    [DataContract]
    public enum RecipientType
    {
        [EnumMember] User = 0,
        [EnumMember] Group = 1
    }
}
