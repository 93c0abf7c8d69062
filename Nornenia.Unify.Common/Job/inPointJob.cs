using System;
using System.Runtime.Serialization;

namespace Nornenia.Unify.Common.Job
{
    /// <summary>
    /// One row of the job queue table: id, dates, job type, status (int of <see cref="Job.JobStatus"/>),
    /// the item uri it works on, its settings (serialized by the job kind), the last message and the
    /// resume information.
    /// </summary>
    [Serializable]
    [DataContract]
    public partial class inPointJob
    {
        [DataMember] public int JobId { get; set; }
        [DataMember] public DateTime CreateDate { get; set; }
        [DataMember] public DateTime FinishDate { get; set; }
        [DataMember] public string Jobtype { get; set; }
        /// <summary>Status as stored (int of <see cref="Job.JobStatus"/>).</summary>
        [DataMember] public int JobStatus { get; set; }
        [DataMember] public string Itemuri { get; set; }
        [DataMember] public byte[] Settings { get; set; }
        [DataMember] public string JobMsg { get; set; }
        [DataMember] public string Resume { get; set; }

        /// <summary>The status as <see cref="Job.JobStatus"/>.</summary>
        [IgnoreDataMember]
        public JobStatus Status
        {
            get => (JobStatus)JobStatus;
            set => JobStatus = (int)value;
        }

        public override string ToString()
        {
            return string.Format("inPointJob JobId: {0}, Type: {1}, Status: {2}, Itemuri: {3}, Created: {4:o}, Finished: {5:o}",
                JobId, Jobtype, Status, Itemuri, CreateDate, FinishDate);
        }
    }
}
