using System.Runtime.Serialization;

namespace inPoint.Common.DocTemplates
{
    /// <summary>Asks for the placeholder values of a template for a target element and document.</summary>
    [DataContract]
    public partial class ReplacePlaceholderRequest
    {
        [DataMember] public string DocTemplateId { get; set; }
        [DataMember] public string PluginVersion { get; set; }
        [DataMember] public string TargetElementItemUri { get; set; }
        [DataMember] public string TargetDocName { get; set; }
        /// <summary>Item URI of an archived document whose values the placeholders may use.</summary>
        [DataMember] public string ArchivedDocItemUri { get; set; }
        [DataMember] public string[] AttachmentFileNames { get; set; }
        [DataMember] public AutoIdSource AutoIdSource { get; set; }
    }
}
