using System.Runtime.Serialization;

namespace inPoint.Common.DocTemplates
{
    // Added for the callers in part 014 (UnifyWcf.37.cs DocTemplate_ReplacePlaceholders; helper unify4).
    public partial class ReplacePlaceholderRequest
    {
        /// <summary>Where the placeholder values come from; optional.</summary>
        [DataMember] public ReplacePlaceholderContext Context { get; set; }
    }
}
