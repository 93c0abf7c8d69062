using System.Runtime.Serialization;

namespace Nornenia.Unify.Common
{
    /// <summary>
    /// Whether a notification recipient id is a user or a group (UnifyWcf maps it onto
    /// Ixvavik.Notification.RecipientType; the web API's FolderTemplateDTO).
    /// </summary>
    [DataContract]
    public enum RecipientType
    {
        [EnumMember] User = 0,
        [EnumMember] Group = 1
    }
}
