using System.Runtime.Serialization;

namespace Nornenia.API
{
    /// <summary>
    /// A workflow the current user may start (Unify's workflow list, filled from the Axonivy
    /// process starts).
    /// </summary>
    [DataContract]
    public partial class Workflow
    {
        [DataMember] public string Id { get; set; }
        [DataMember] public string Name { get; set; }
        [DataMember] public string DisplayName { get; set; }
        [DataMember] public string Description { get; set; }
        [DataMember] public string StartLink { get; set; }
        [DataMember] public string FullRequestPath { get; set; }
    }
}
