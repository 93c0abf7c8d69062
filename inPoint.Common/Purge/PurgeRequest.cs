using System;
using System.Runtime.Serialization;

namespace inPoint.Common.Purge
{
    /// <summary>
    /// A purge (deletion) request as the service hands it out and takes it back
    /// (PurgeJob_ListRequests, PurgeJob_GetRequest, PurgeJob_ChangeRequest). Filled from the job-side
    /// request by inPoint.Jobs.Purge.PurgeRequest.CopyToCommon.
    /// </summary>
    [DataContract]
    public partial class PurgeRequest
    {
        /// <summary>Public key of the request (the job side calls it Pid).</summary>
        [DataMember] public string RequestId { get; set; }
        [DataMember] public string Name { get; set; }
        [DataMember] public string Description { get; set; }
        [DataMember] public int CreatorId { get; set; }
        [DataMember] public DateTime CreationDate { get; set; }
        /// <summary>Item URI of the case (work order) the purge belongs to.</summary>
        [DataMember] public string WorkOrder { get; set; }
        /// <summary>Item URI of the folder that receives the audit of the purge.</summary>
        [DataMember] public string AuditLocation { get; set; }
        [DataMember] public bool IsRecursive { get; set; }
        [DataMember] public DateTime StartDate { get; set; }
        [DataMember] public DateTime FinishedDate { get; set; }
        [DataMember] public int Priority { get; set; }
        [DataMember] public PurgeStatus Status { get; set; }
        /// <summary>Machine that processes the request.</summary>
        [DataMember] public string Machine { get; set; }
    }
}
