/*
 * A serializable message from template processing. Its text form shows the span first, then the
 * kind in lower case, then the message.
 */
using System.Runtime.Serialization;

namespace inPoint.Common.DocTemplates
{
    /// <summary>One message of template processing: kind, place in the text and text.</summary>
    [DataContract]
    public partial class LogMessage
    {
        public LogMessage()
        {
        }

        public LogMessage(ParserMessageType type = ParserMessageType.Error, SourceSpan span = null, string detail = null)
        {
            Type = type;
            Span = span;
            Message = detail;
        }

        [DataMember] public ParserMessageType Type { get; set; }
        [DataMember] public SourceSpan Span { get; set; }
        [DataMember] public string Message { get; set; }

        public override string ToString()
        {
            // With span "t.txt(3,5)-(3,9)", kind Warning and message "x", this gives
            // "t.txt(3,5)-(3,9) warning: x". Without a span, the text starts at the kind.
            string place = Span == null ? string.Empty : Span.ToString() + " ";
            return place + Type.ToString().ToLowerInvariant() + ": " + Message;
        }
    }
}
