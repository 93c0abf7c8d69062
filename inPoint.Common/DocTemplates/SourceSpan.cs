/*
 * A serializable range of a template text. It prints as the file name, then the start position,
 * then a dash and the end position when an end is set.
 */
using System.Runtime.Serialization;

namespace inPoint.Common.DocTemplates
{
    /// <summary>A range of a template text: file name, start and end.</summary>
    [DataContract]
    public partial class SourceSpan
    {
        public SourceSpan()
        {
        }

        public SourceSpan(string fileName, TextPosition start, TextPosition end)
        {
            FileName = fileName;
            Start = start;
            End = end;
        }

        [DataMember] public string FileName { get; set; }
        [DataMember] public TextPosition Start { get; set; }
        [DataMember] public TextPosition End { get; set; }

        public override string ToString()
        {
            return (FileName ?? string.Empty) + (Start == null ? string.Empty : Start.ToString())
                + (End == null ? string.Empty : "-" + End.ToString());
        }
    }
}
