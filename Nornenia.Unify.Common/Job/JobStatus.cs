using System.Runtime.Serialization;

namespace Nornenia.Unify.Common.Job
{
    /// <summary>State of a queued job, stored as an int in the job table's status column.</summary>
    [DataContract]
    public enum JobStatus
    {
        [EnumMember] Pending = 0,
        [EnumMember] InProgress = 1,
        [EnumMember] Processing = 2,
        [EnumMember] Paused = 3,
        [EnumMember] Finished = 4,
        [EnumMember] Error = 5,
    }
}
