using System;
using System.Runtime.Serialization;

namespace Nornenia.Unify.Common
{
    /// <summary>
    /// A document handed to a workflow (Workflow_GetDocuments): its identity, place, history and a
    /// preview link.
    /// </summary>
    [DataContract]
    public partial class WFDocument
    {
        [DataMember] public string ItemUri { get; set; }
        [DataMember] public string Name { get; set; }
        [DataMember] public string Breadcrumb { get; set; }
        [DataMember] public string CreatedBy { get; set; }
        [DataMember] public DateTime CreationDate { get; set; }
        [DataMember] public string ModifiedBy { get; set; }
        [DataMember] public DateTime? ModifiedDate { get; set; }
        [DataMember] public long FileSize { get; set; }
        [DataMember] public int Version { get; set; }
        [DataMember] public string PreviewURL { get; set; }
    }
}
