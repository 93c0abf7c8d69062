/*
 * Carries one workflow task as a data contract, made of the task's own fields plus the fields of
 * the case it belongs to. Its members have counterparts in the hsTask type of the HSService types,
 * though some names differ in spelling.
 */
using System;
using System.Runtime.Serialization;

namespace Nornenia.Unify.Common
{
    /// <summary>
    /// A workflow task of the current user, as the Axonivy engine reports it (Unify's task list).
    /// </summary>
    [DataContract]
    public partial class WorkflowTask
    {
        [DataMember] public long Id { get; set; }
        [DataMember] public string Name { get; set; }
        [DataMember] public string Description { get; set; }
        [DataMember] public string DisplayDescriptionTemplate { get; set; }
        [DataMember] public string State { get; set; }
        [DataMember] public string Priority { get; set; }
        /// <summary>
        /// Named ExpirePriority here; the matching hsTask field is spelled expiryPriority.
        /// </summary>
        [DataMember] public string ExpirePriority { get; set; }
        [DataMember] public DateTime StartTimeStamp { get; set; }
        /// <summary>
        /// Non-nullable, so a task without an expiry still carries a DateTime, by default
        /// DateTime.MinValue.
        /// </summary>
        [DataMember] public DateTime ExpiryTimeStamp { get; set; }
        [DataMember] public string ActivatorName { get; set; }
        [DataMember] public string WorkerUserName { get; set; }
        [DataMember] public string WorkerFullName { get; set; }
        [DataMember] public string ApplicationName { get; set; }
        [DataMember] public string FullRequestPath { get; set; }
        /// <summary>
        /// Identifies the case that owns the task; the Case* members below describe that case.
        /// </summary>
        [DataMember] public long CaseId { get; set; }
        [DataMember] public string CaseName { get; set; }
        [DataMember] public string CaseDescription { get; set; }
        [DataMember] public string CaseState { get; set; }
        [DataMember] public string CasePriority { get; set; }
        [DataMember] public string CaseCreatorUserName { get; set; }
        [DataMember] public DateTime CaseStartTimestamp { get; set; }
    }
}
