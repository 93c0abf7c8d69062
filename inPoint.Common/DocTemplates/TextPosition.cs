using System.Runtime.Serialization;

namespace inPoint.Common.DocTemplates
{
    /// <summary>A position in a template text (offset, column and line, as Scriban counts them).</summary>
    [DataContract]
    public partial class TextPosition
    {
        public TextPosition()
        {
        }

        public TextPosition(int offset, int column, int line)
        {
            Offset = offset;
            Column = column;
            Line = line;
        }

        [DataMember] public int Offset { get; set; }
        [DataMember] public int Column { get; set; }
        [DataMember] public int Line { get; set; }

        /// <summary>Line and column counted from 1, as an editor shows them.</summary>
        public override string ToString()
        {
            return "(" + (Line + 1) + "," + (Column + 1) + ")";
        }
    }
}
