using System.Collections.Generic;
using System.Linq;

namespace inPoint.Common.DocTemplates
{
    /// <summary>The messages collected while a document is made from a template.</summary>
    public partial class ErrorValuesList : List<ErrorValues>
    {
        public bool HasErrors
        {
            get { return this.Any(e => e != null && e.HasErrors); }
        }

        public bool HasWarnings
        {
            get { return this.Any(e => e != null && e.HasWarnings); }
        }

        /// <summary>
        /// Adds the non-null <paramref name="messages"/> as one entry for <paramref name="location"/>
        /// and returns how many were added (0 adds no entry).
        /// </summary>
        public int AddMessages(string location, string inputText, IList<LogMessage> messages)
        {
            LogMessage[] kept = messages == null ? new LogMessage[0] : messages.Where(m => m != null).ToArray();
            if (kept.Length == 0)
            {
                return 0;
            }
            Add(new ErrorValues(location, inputText, kept));
            return kept.Length;
        }

        /// <summary>
        /// Adds the non-empty <paramref name="infoMessages"/> as information messages of one entry
        /// for <paramref name="location"/> and returns how many were added (0 adds no entry).
        /// </summary>
        public int AddInfos(string location, string content, params string[] infoMessages)
        {
            LogMessage[] kept = (infoMessages ?? new string[0])
                .Where(m => !string.IsNullOrEmpty(m))
                .Select(m => new LogMessage(ParserMessageType.Info, null, m))
                .ToArray();
            if (kept.Length == 0)
            {
                return 0;
            }
            Add(new ErrorValues(location, content, kept));
            return kept.Length;
        }
    }
}
