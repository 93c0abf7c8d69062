using System.Runtime.Serialization;

namespace Nornenia.Unify.Common
{
    /// <summary>
    /// How the client shows the value of a search attribute (SearchAttribute's display type; UnifyWcf
    /// builds a Date attribute for the modified-date filter of a feed).
    /// </summary>
    [DataContract]
    public enum SearchAttributeDisplayType
    {
        [EnumMember] NotSet = 0,
        [EnumMember] Text = 1,
        [EnumMember] Number = 2,
        [EnumMember] Date = 3,
        [EnumMember] DateTime = 4,
        [EnumMember] Boolean = 5,
        [EnumMember] List = 6
    }
}
