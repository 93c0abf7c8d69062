namespace Nornenia.Notification
{
    /// <summary>
    /// Names of the archive events a notification refers to (passed as object ids to
    /// Ixvavik.Notification.Factory.Send, e.g. by the notification test of Nornenia.WCF).
    /// </summary>
    public static partial class LogEvent
    {
        /// <summary>A document was shown.</summary>
        public const string DBM_DOC_SHOW = "DBM_DOC_SHOW";

        /// <summary>A document was created.</summary>
        public const string DBM_DOC_CREATE = "DBM_DOC_CREATE";
    }
}
