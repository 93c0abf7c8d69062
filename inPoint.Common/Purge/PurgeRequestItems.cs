using System;
using System.Runtime.Serialization;

namespace inPoint.Common.Purge
{
    /// <summary>
    /// One listed item of a purge request (PurgeJob_ListItems). The fields are those the purge job
    /// keeps per item (inPoint.Jobs.Purge.PurgeItemSimple).
    /// </summary>
    [DataContract]
    public partial class PurgeRequestItems
    {
        [DataMember] public long Id { get; set; }
        [DataMember] public string ItemUri { get; set; }
        [DataMember] public PurgeItemStatus Status { get; set; }
        [DataMember] public string ErrorLog { get; set; }
        [DataMember] public DateTime? RetentionDate { get; set; }
    }
}
