using System.Collections.Generic;
using System.Runtime.Serialization;

namespace inPoint.Common.DocTemplates
{
    // Added for the callers in part 014 (UnifyWcf.37.cs DocTemplate_CreateDocument logs them; helper unify4).
    public partial class CreateDocumentResponse
    {
        /// <summary>Item URIs of the documents created from the template; empty or null when none was created.</summary>
        [DataMember] public List<string> Ids { get; set; }
    }
}
