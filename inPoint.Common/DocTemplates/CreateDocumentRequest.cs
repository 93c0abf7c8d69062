using System.Runtime.Serialization;

namespace inPoint.Common.DocTemplates
{
    /// <summary>Asks for a new document made from a template in a target element.</summary>
    [DataContract]
    public partial class CreateDocumentRequest
    {
        [DataMember] public string DocTemplateId { get; set; }
        [DataMember] public string TargetElementItemUri { get; set; }
        [DataMember] public string TargetDocumentName { get; set; }
        [DataMember] public AutoIdSource AutoIdSource { get; set; }
        /// <summary>Plug-in version for old-style templates.</summary>
        [DataMember] public string PluginVersion { get; set; }
        /// <summary>Report errors in the response instead of failing.</summary>
        [DataMember] public bool DetailedErrorMessages { get; set; }
    }
}
