using System.Runtime.Serialization;

namespace Nornenia.Unify.Common
{
    /// <summary>
    /// Which elements IUnifyWcf.ApplyElementFormat gives a format: the element itself, its direct
    /// children, its whole subtree, or every element of its site (of the format's element type).
    /// </summary>
    [DataContract]
    public enum ElementFormatScope
    {
        [EnumMember] Element = 0,
        [EnumMember] Children = 1,
        [EnumMember] Subtree = 2,
        [EnumMember] Site = 3,
    }
}
