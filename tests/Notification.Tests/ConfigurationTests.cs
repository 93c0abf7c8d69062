/*
 * Checks where NotificationConfigurationManager gets its SMTP settings: from notification.config
 * after Settings.FromFile clears the job settings, and from the installed NotificationJobSettings
 * object once Settings.Job sets one.
 */
using Cryptography;
using Ixvavik.Notification;
using Xunit;

namespace Notification.Tests
{
    public class ConfigurationTests
    {
        [Fact]
        public void SettingsComeFromTheFileUntilJobSettingsAreGiven()
        {
            Settings.FromFile();
            Assert.Equal("127.0.0.1", NotificationConfigurationManager.SMTPServer);
            Assert.Equal(2525, NotificationConfigurationManager.SMTPPort);
            Assert.False(NotificationConfigurationManager.SMTPEnableSsl);
            Assert.Equal(3, NotificationConfigurationManager.Retries);
            // A password that does not decrypt is used as plain text.
            Assert.Equal("plain-pw", NotificationConfigurationManager.SMTPPassword);

            NotificationJobSettings job = Settings.Job();
            // Changing Password on the object after it was installed still changes SMTPPassword,
            // so the manager reads that live object; a whitespace password later reads as "".
            job.Password = Crypter.encrypt("secret");
            Assert.Equal("jobs@nornenia.example", NotificationConfigurationManager.SMTPSender);
            Assert.Equal(2, NotificationConfigurationManager.Retries);
            Assert.Equal("secret", NotificationConfigurationManager.SMTPPassword);
            job.Password = " ";
            Assert.Equal("", NotificationConfigurationManager.SMTPPassword);
        }
    }
}
