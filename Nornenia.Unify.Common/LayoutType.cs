using System.Runtime.Serialization;

namespace Nornenia.Unify.Common
{
    /// <summary>Kind of a saved layout (stored as a number in ip_layout.layout_type).</summary>
    [DataContract]
    public enum LayoutType
    {
        [EnumMember] Default = 0,
        [EnumMember] DefaultUserOverride = 1,
        [EnumMember] Custom = 2,
    }
}
