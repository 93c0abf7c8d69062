using System;
using System.Runtime.Serialization;

namespace Nornenia.Unify.Common
{
    /// <summary>
    /// Old single statuses of a hierarchy item, still filled from <see cref="ItemStatuses"/> for older
    /// clients (see HierarchyElement.Status).
    /// </summary>
    [DataContract]
    public enum HierarchyItemStatus
    {
        [EnumMember] None = 0,
        [EnumMember] Approved = 1,
        [EnumMember] Discard = 2,
        [EnumMember] Publish = 3,
        [EnumMember] ReadOnly = 4,
    }
}
