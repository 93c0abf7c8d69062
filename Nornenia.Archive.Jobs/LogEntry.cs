/*
 * One stored job-log entry: the job it belongs to, when it was written, the running error and
 * processed counts, and the reference, title and message passed to LogError, exchanged over WCF as
 * a data contract.
 */
using System;
using System.Runtime.Serialization;

namespace Nornenia.Archive.Jobs
{
    /// <summary>One entry of a job's log, as written by IJobManagerForJob.LogError.</summary>
    [DataContract(Namespace = "http://schemas.nornenia.com/Archive/Jobs")]
    public partial class LogEntry
    {
        [DataMember]
        public string JobId { get; set; }

        [DataMember]
        public DateTime Date { get; set; }

        [DataMember]
        public int ErrorCount { get; set; }

        [DataMember]
        public int Processed { get; set; }

        [DataMember]
        public string Reference { get; set; }

        [DataMember]
        public string Title { get; set; }

        [DataMember]
        public string Message { get; set; }

        public override string ToString()
        {
            // The u format writes Date as universal sortable text ending in Z, without converting
            // it to UTC.
            return string.Format("{0:u} {1}: {2}", Date, Title, Message);
        }
    }
}
