using System.Linq;
using System.Runtime.Serialization;
using System.Text;

namespace inPoint.Common.DocTemplates
{
    /// <summary>The messages one step of template processing produced, with the step and the text it worked on.</summary>
    [DataContract]
    public partial class ErrorValues
    {
        public ErrorValues()
        {
        }

        public ErrorValues(string location, string input, LogMessage[] messages)
        {
            Location = location;
            Input = input;
            Messages = messages;
        }

        /// <summary>Step (or place) that produced the messages.</summary>
        [DataMember] public string Location { get; set; }
        /// <summary>Text that was processed (template text, item URI ...).</summary>
        [DataMember] public string Input { get; set; }
        [DataMember] public LogMessage[] Messages { get; set; }

        public bool HasErrors
        {
            get { return HasMessages(ParserMessageType.Error); }
        }

        public bool HasWarnings
        {
            get { return HasMessages(ParserMessageType.Warning); }
        }

        private bool HasMessages(ParserMessageType type)
        {
            return Messages != null && Messages.Any(m => m != null && m.Type == type);
        }

        public override string ToString()
        {
            return ToString(false);
        }

        /// <summary>Location and messages, one per line; <paramref name="detailed"/> adds the processed text.</summary>
        public string ToString(bool detailed)
        {
            var text = new StringBuilder(Location ?? string.Empty);
            if (detailed && !string.IsNullOrEmpty(Input))
            {
                text.Append(" [").Append(Input).Append(']');
            }
            if (Messages != null)
            {
                foreach (LogMessage message in Messages.Where(m => m != null))
                {
                    text.AppendLine().Append("  ").Append(message);
                }
            }
            return text.ToString();
        }
    }
}
