using System.Runtime.Serialization;

namespace inPoint.Common.DocTemplates
{
    /// <summary>
    /// The context a placeholder replacement runs in: the source of the column values the placeholders name
    /// (part 014 UnifyWcf.37.cs; helper unify4).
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
