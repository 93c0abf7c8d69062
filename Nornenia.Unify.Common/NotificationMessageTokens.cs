namespace Nornenia.Unify.Common
{
    /// <summary>
    /// Placeholders in the title and body of a notification message that the Unify service replaces before sending
    /// (UnifyWcf reminders). Written like the mail sender's own placeholders (%RECIPIENT%).
    /// </summary>
    public static partial class NotificationMessageTokens
    {
        public const string Title = "%TITLE%";
        public const string Username = "%USERNAME%";
        public const string Link = "%LINK%";
        public const string ObjectName = "%OBJECTNAME%";
        public const string Application = "%APPLICATION%";
        public const string Language = "%LANGUAGE%";
        public const string Version = "%VERSION%";
    }
}
