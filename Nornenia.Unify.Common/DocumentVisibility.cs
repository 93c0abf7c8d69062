using System;
using System.Runtime.Serialization;

namespace Nornenia.Unify.Common
{
    /// <summary>
    /// Where a document field of an element format is shown (flags; None = nowhere).
    /// </summary>
    [Flags]
    [DataContract]
    public enum DocumentVisibility
    {
        [EnumMember] None = 0,
        [EnumMember] ShowDetailPage = 1,
    }
}
