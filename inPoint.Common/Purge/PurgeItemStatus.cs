using System.Runtime.Serialization;

namespace inPoint.Common.Purge
{
    /// <summary>
    /// State of one item of a purge request. The order matters: the purge job compares with
    /// <c>&lt;</c> / <c>&lt;=</c> <see cref="Error"/>, so every state that blocks the purge
    /// (<see cref="Modified"/>, <see cref="NotFound"/>, <see cref="Protected"/>, <see cref="Error"/>)
    /// is <see cref="Error"/> or above, and the state of a usable item lies below it.
    /// </summary>
    [DataContract]
    public enum PurgeItemStatus
    {
        /// <summary>Listed, not checked yet.</summary>
        [EnumMember] None = 0,
        /// <summary>Checked; the item may be purged.</summary>
        [EnumMember] ReadyToPurge = 1,
        /// <summary>The check failed with an error.</summary>
        [EnumMember] Error = 2,
        /// <summary>The item changed after it was listed.</summary>
        [EnumMember] Modified = 3,
        /// <summary>The item does not exist (any more).</summary>
        [EnumMember] NotFound = 4,
        /// <summary>The item is protected (retention) and must not be purged.</summary>
        [EnumMember] Protected = 5,
    }
}
