using System.Collections.Generic;
using System.Runtime.Serialization;

namespace inPoint.Common.DocTemplates
{
    // UnifyWcf.DocTemplate_CreateDocument logs them.
    public partial class CreateDocumentResponse
    {
        /// <summary>Item URIs of the documents created from the template; empty or null when none was created.</summary>
        [DataMember] public List<string> Ids { get; set; }
    }
}
