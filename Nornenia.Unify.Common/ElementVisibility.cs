using System;
using System.Runtime.Serialization;

namespace Nornenia.Unify.Common
{
    /// <summary>
    /// Where an element field of an element format is shown (flags; None = nowhere).
    /// </summary>
    [Flags]
    [DataContract]
    public enum ElementVisibility
    {
        [EnumMember] None = 0,
        [EnumMember] ShowDetailPage = 1,
    }
}
