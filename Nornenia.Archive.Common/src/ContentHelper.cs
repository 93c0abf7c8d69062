/*
 * Recognizes workflow report content by comparing its file extension with .pamreport, ignoring
 * case.
 */
using System;

namespace Nornenia.Archive.Common
{
    public class ContentHelper
    {
        public ContentHelper()
        {
        }

        public static readonly string WfReportExtension = ".pamreport";

        public static bool IsWorkflowReport(IContent content)
        {
            // Path.GetExtension includes the leading dot, which matches the stored value.
            return WfReportExtension .Equals(System.IO.Path.GetExtension (content.File .Name), StringComparison.CurrentCultureIgnoreCase);
        }
    }
}
