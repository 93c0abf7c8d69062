using System;

namespace inPoint.Common
{
    /// <summary>
    /// Reader of the strings that the code keeps hidden as hex keys (used as
    /// <c>using A = inPoint.Common.L10n; ... A._("0124")</c>). The table these keys are read from is
    /// not part of the project, so nothing is decoded: every call fails with a clear exception.
    /// </summary>
    public static partial class L10n
    {
        public const string NotAvailableMessage = "hidden string table not available";

        /// <summary>
        /// Would return the text stored under <paramref name="key"/>; always throws
        /// <see cref="NotSupportedException"/> because the hidden string table is not available.
        /// </summary>
        public static string _(string key)
        {
            throw new NotSupportedException(NotAvailableMessage + " (key " + (key ?? "null") + ")");
        }
    }
}
