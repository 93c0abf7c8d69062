using System.Runtime.Serialization;

namespace Nornenia.Unify.Common.Job
{
    /// <summary>Kinds of queued jobs; the name is stored in the job table's job_type column.</summary>
    [DataContract]
    public enum JobTypes
    {
        /// <summary>A job queued by a client (folder creation from a template, relocation ...).</summary>
        [EnumMember] ClientJob = 0,
    }
}
