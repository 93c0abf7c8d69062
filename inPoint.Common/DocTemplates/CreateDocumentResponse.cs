using System.Runtime.Serialization;

namespace inPoint.Common.DocTemplates
{
    /// <summary>The created document (file name and handle of the file), the auto id used and any errors.</summary>
    [DataContract]
    public partial class CreateDocumentResponse
    {
        [DataMember] public AutoIdSource AutoId { get; set; }
        [DataMember] public string FileName { get; set; }
        [DataMember] public byte[] NorneniaFileHandleData { get; set; }
        [DataMember] public ErrorValues[] Errors { get; set; }
    }
}
