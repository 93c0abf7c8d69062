using System.Runtime.Serialization;

namespace inPoint.Common.DocTemplates
{
    /// <summary>Result of a template operation: the template id and what changed.</summary>
    [DataContract]
    [KnownType(typeof(DocTemplateInfo))]
    [KnownType(typeof(DocTemplateInfoFull))]
    public abstract partial class DocTemplateInfoBase
    {
        [DataMember] public string Id { get; set; }
        [DataMember] public DocTemplateChanges Changes { get; set; }

        public override string ToString()
        {
            return GetType().Name + " Id=" + Id + ", Changes=" + Changes;
        }
    }
}
