using System.Runtime.Serialization;

namespace inPoint.Common.DocTemplates
{
    /// <summary>
    /// The context a placeholder replacement runs in: the source of the column values the placeholders name
    /// (UnifyWcf.DocTemplate_ReplacePlaceholders).
    /// </summary>
    [DataContract]
    public partial class ReplacePlaceholderContext
    {
        [DataMember] public string ColumnSource { get; set; }

        public override string ToString()
        {
            return ColumnSource;
        }
    }
}
