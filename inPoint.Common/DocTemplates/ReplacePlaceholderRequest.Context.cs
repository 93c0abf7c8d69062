using System.Runtime.Serialization;

namespace inPoint.Common.DocTemplates
{
    // Read by UnifyWcf.DocTemplate_ReplacePlaceholders.
    public partial class ReplacePlaceholderRequest
    {
        /// <summary>Where the placeholder values come from; optional.</summary>
        [DataMember] public ReplacePlaceholderContext Context { get; set; }
    }
}
