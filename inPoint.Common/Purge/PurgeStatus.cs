using System.Runtime.Serialization;

namespace inPoint.Common.Purge
{
    /// <summary>
    /// Life cycle of a purge (deletion) request. An administrator creates the request
    /// (<see cref="StatusCreated"/>), adds items (<see cref="StatusListItem"/>), has them validated
    /// (<see cref="StatusValidating"/>, <see cref="StatusValidated"/>) and releases it to the purge job
    /// (<see cref="Verify"/>). The job deletes the items and ends in <see cref="AuditReady"/>, or
    /// <see cref="AuditOverload"/> when the audit holds ten or more extra rows. A request that is
    /// cancelled is marked <see cref="Supercede"/>; the job then winds it up as <see cref="Superseded"/>.
    /// The value is stored as an int; the order follows the life cycle.
    /// </summary>
    [DataContract]
    public enum PurgeStatus
    {
        [EnumMember] StatusCreated = 0,
        [EnumMember] StatusListItem = 1,
        [EnumMember] StatusValidating = 2,
        [EnumMember] StatusValidated = 3,
        [EnumMember] Verify = 4,
        [EnumMember] AuditReady = 5,
        [EnumMember] AuditOverload = 6,
        [EnumMember] Supercede = 7,
        [EnumMember] Superseded = 8,
    }
}
