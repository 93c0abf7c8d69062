using System.Runtime.Serialization;

namespace Nornenia.Unify.Common
{
    /// <summary>
    /// Which kind of item an entry of IUnifyWcf.GetMyUserResources is (UnifyWcf.GetMyUserResources and
    /// BuildUserResource: Search entries carry a search, Document/MyDocuments a document
    /// URI, Elements/MyElements an element URI, MyAll either).
    /// </summary>
    [DataContract]
    public enum MyUserResourceType
    {
        [EnumMember] MyElements = 0,
        [EnumMember] MyDocuments = 1,
        [EnumMember] MyAll = 2,
        [EnumMember] MyTasksOpen = 3,
        [EnumMember] Search = 4,
        [EnumMember] Document = 5,
        [EnumMember] Elements = 6
    }
}
