using System.Runtime.Serialization;

namespace Nornenia.Unify.Common.Search
{
    /// <summary>
    /// Kind of an indexed item (document is the same value as Document).
    /// </summary>
    [DataContract]
    public enum ItemType
    {
        [EnumMember] All = 0,
        [EnumMember] Document = 1,
        document = 1,
        [EnumMember] Folder = 2,
        [EnumMember] File = 3,
        [EnumMember] Attachment = 4,
    }
}
