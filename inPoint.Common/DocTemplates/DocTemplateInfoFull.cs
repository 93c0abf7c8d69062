using System.Runtime.Serialization;

namespace inPoint.Common.DocTemplates
{
    /// <summary>The full result of a template operation: id, changes and the template itself.</summary>
    [DataContract]
    public partial class DocTemplateInfoFull : DocTemplateInfoBase
    {
        [DataMember] public DocTemplate Template { get; set; }

        /// <summary>The result for <paramref name="template"/> (which may be null when it was not found).</summary>
        public static DocTemplateInfoFull Create(DocTemplateChanges changes, DocTemplate template)
        {
            return new DocTemplateInfoFull
            {
                Id = template == null ? null : template.Id,
                Changes = changes,
                Template = template,
            };
        }
    }
}
