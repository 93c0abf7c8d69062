using System.Runtime.Serialization;

namespace Nornenia.Unify.Common
{
    /// <summary>Priority of a reminder (stored as int; -1 = not read). The upper-case names are the same values.</summary>
    [DataContract]
    public enum ReminderPriority
    {
        [EnumMember] None = 0,
        [EnumMember] Low = 1,
        [EnumMember] Normal = 2,
        [EnumMember] High = 3,
        NONE = None,
        LOW = Low,
        NORMAL = Normal,
        HIGH = High,
    }
}
