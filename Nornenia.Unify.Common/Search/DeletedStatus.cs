using System.Runtime.Serialization;

namespace Nornenia.Unify.Common.Search
{
    /// <summary>
    /// Which items a search returns by their deleted state: Exist = not deleted (NotDeleted and
    /// NonDeleted are the same value), Deleted = only deleted, All = both.
    /// </summary>
    [DataContract]
    public enum DeletedStatus
    {
        [EnumMember] Exist = 0,
        NotDeleted = 0,
        NonDeleted = 0,
        [EnumMember] Deleted = 1,
        [EnumMember] All = 2,
    }
}
