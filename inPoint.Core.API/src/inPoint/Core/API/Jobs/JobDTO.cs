/*
 * Job state as returned by the jobs endpoint; FinishDate is null when the source carries a default
 * finish date.
 */
using System;
using Nornenia.Unify.Common.Job;

namespace inPoint.Core.API.Jobs
{
    public class JobDTO
    {
        public string JobType { get; set; }
        public JobStatus JobStatus { get; set; }
        public string JobMsg { get; set; }
        public int JobId { get; set; }
        public DateTime CreateDate { get; set; }
        public DateTime? FinishDate { get; set; }
    }
}
