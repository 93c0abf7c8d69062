using System.IO;

namespace Localization
{
    /// <summary>
    /// Names and messages of the notification module: configuration keys (they must equal the
    /// ConfigurationProperty names of NotificationConfiguration and SMTPSettings), the section name,
    /// the temp folder names and the texts of logged or thrown errors.
    /// </summary>
    internal static partial class ControlString
    {
        // Configuration section <NotificationSettings Retries=".." TestRecipient=".."><SMTPSettings .../></NotificationSettings>
        internal const string _notificationSettings = "NotificationSettings";
        internal const string _retries = "Retries";
        internal const string _testRecipient = "TestRecipient";
        internal const string _sMTPSettings = "SMTPSettings";

        // Attributes of the SMTPSettings element
        internal const string _server = "Server";
        internal const string _port = "Port";
        internal const string _enableSsl = "EnableSsl";
        internal const string _sender = "Sender";
        internal const string _senderName = "SenderName";
        internal const string _user = "User";
        internal const string _password = "Password";
        internal const string _bulkMerge = "BulkMerge";

        // Logger name of NotificationConfigurationManager
        internal const string _configurationManager = "Ixvavik.Notification.NotificationConfigurationManager";

        internal const string _notificationConfigurationNotDefined = "The notification configuration section 'NotificationSettings' is not defined.";
        internal const string _notificationConfigurationFileNotDefined = "The notification configuration could not be read from the file: ";
        internal const string _AttachmentTempFileNameNotSetException = "The attachment has not been written to a temporary file yet (call DownloadAttachment first).";

        // Temp folders: Path.GetTempPath() + _tempDir, then + _genericTemporaryDir (GetTempPath ends with a separator).
        internal static readonly string _tempDir = "Ixvavik.Notification";
        internal static readonly string _genericTemporaryDir = Path.DirectorySeparatorChar + "Attachments";
    }
}
