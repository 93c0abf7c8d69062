using System.Runtime.Serialization;

namespace inPoint.Common.DocTemplates
{
    /// <summary>The short result of a template operation: id and changes, without the template.</summary>
    [DataContract]
    public partial class DocTemplateInfo : DocTemplateInfoBase
    {
        /// <summary>The short form of <paramref name="info"/> (null stays null).</summary>
        public static DocTemplateInfo Create(DocTemplateInfoBase info)
        {
            if (info == null)
            {
                return null;
            }
            return new DocTemplateInfo { Id = info.Id, Changes = info.Changes };
        }
    }
}
