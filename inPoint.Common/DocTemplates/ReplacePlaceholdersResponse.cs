using System.Collections.Generic;
using System.Runtime.Serialization;

namespace inPoint.Common.DocTemplates
{
    /// <summary>The placeholder values by key, and the auto id source after the computation.</summary>
    [DataContract]
    public partial class ReplacePlaceholdersResponse
    {
        [DataMember] public Dictionary<string, string> Placeholders { get; set; }
        [DataMember] public AutoIdSource AutoIdSource { get; set; }
    }
}
