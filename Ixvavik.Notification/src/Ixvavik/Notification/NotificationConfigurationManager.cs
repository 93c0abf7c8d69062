/*
 * Resolves the SMTP, retry and test-recipient settings used for sending notifications from one of
 * two static sources: a NotificationJobSettings object passed to one constructor, or a
 * NotificationConfiguration section loaded from a mapped config file or, lazily, from the
 * application's own configuration. Both constructors write static fields, so creating an instance
 * changes what the static properties return for the whole process. In each SMTP, retry and
 * test-recipient getter, job settings take precedence over the section once they are set. The temp
 * directory used by Attachment.DownloadAttachment is built on first read and then cached.
 */
using log4net;
using System;
using System.Configuration;
using System.IO;
using Cryptography;
using static Localization.ControlString;

namespace Ixvavik.Notification
{
    /// <summary>
    /// class for manage configuration settings of notification service
    /// </summary>
    public class NotificationConfigurationManager
    {
        /// <summary>
        /// Cached temp directory path; it stays empty until NotificationTempDir is first read.
        /// </summary>
        private static string notificationTempDir;
        /// <summary>
        /// message logging
        /// </summary>
        public readonly static ILog log = LogManager.GetLogger(_configurationManager);
        /// <summary>
        /// Shared by all instances. It is set by the file-based constructor, or on first use by
        /// NotificationConfig when still null.
        /// </summary>
        private static NotificationConfiguration notificationConfig = null;
        /// <summary>
        /// Set only by the settings constructor and never cleared. While it is non-null, every
        /// settings getter below ignores the configuration section.
        /// </summary>
        private static NotificationJobSettings notificationJobsettings = null;
        
        /// <summary>
        /// NotificationConfigurationManager constructor
        /// </summary>
        /// <param name="configFile">Name of configuration file</param>
        public NotificationConfigurationManager(string configFile)
        {
            ExeConfigurationFileMap configFileMap = new ExeConfigurationFileMap();
            configFileMap.ExeConfigFilename = configFile;
            // This call sits outside the try, so a failure to open the mapped file propagates to
            // the caller instead of being logged.
            Configuration config = ConfigurationManager.OpenMappedExeConfiguration(configFileMap, ConfigurationUserLevel.None);
            
            // A missing section is logged and swallowed, so construction still succeeds. If
            // GetSection returned null, the field is left null and NotificationConfig later
            // retries against the application's default configuration.
            try
            {
                notificationConfig = (NotificationConfiguration)config.GetSection(NotificationConfiguration.SectionName);
                if (notificationConfig == null)
                    throw new ArgumentException(_notificationConfigurationNotDefined);
            }
            catch (Exception ex)
            {
                log.Error(_notificationConfigurationFileNotDefined + configFile, ex);
            }
        }
        /// <summary>
        /// NotificationConfigurationManager constructor
        /// </summary>
        /// <param name="settings">Object containing all settings</param>
        public NotificationConfigurationManager(NotificationJobSettings settings)
        {
            notificationJobsettings = settings;
        }
        private static NotificationConfiguration NotificationConfig
        {
            get
            {
                // Loads the section from the default application configuration only when the
                // file-based constructor has not already loaded one.
                if (notificationConfig == null)
                    notificationConfig = (NotificationConfiguration)ConfigurationManager.GetSection(NotificationConfiguration.SectionName);
                // Reached only when no job settings exist. A section missing from both sources
                // throws here on the first settings read rather than at construction.
                if (notificationConfig == null)
                    throw new ArgumentException(_notificationConfigurationNotDefined);
                return notificationConfig;
            }
        }
        /// <summary>
        /// SMTP server for sending emails
        /// </summary>
        public static string SMTPServer
        {
            get
            {
                // Same pattern as every getter below: job settings win when present, otherwise the
                // value comes from the configuration section.
                if (notificationJobsettings == null)
                    return NotificationConfig.SMTPSettings.Server;
                else
                    return notificationJobsettings.Server;
            }
        }
        /// <summary>
        /// SMTP port for sending emails
        /// </summary>
        public static int SMTPPort
        {
            get
            {
                if (notificationJobsettings == null)
                    return NotificationConfig.SMTPSettings.Port;
                else
                    return notificationJobsettings.Port;
            }
        }
        /// <summary>
        /// SMTP flag which specifies if to use the SSL encryption
        /// </summary>
        public static bool SMTPEnableSsl
        {
            get
            {
                if (notificationJobsettings == null)
                    return NotificationConfig.SMTPSettings.EnableSsl;
                else
                    return notificationJobsettings.EnableSsl;
            }
        }
        /// <summary>
        /// SMTP email address of the sender
        /// </summary>
        public static string SMTPSender
        {
            get
            {
                if (notificationJobsettings == null)
                    return NotificationConfig.SMTPSettings.Sender;
                else
                    return notificationJobsettings.Sender;
            }
        }
        /// <summary>
        /// SMTP displayed sender name
        /// </summary>
        public static string SMTPSenderName
        {
            get
            {
                if (notificationJobsettings == null)
                    return NotificationConfig.SMTPSettings.SenderName;
                else
                    return notificationJobsettings.SenderName;
            }
        }
        /// <summary>
        /// SMTP user if server requires login, else empty
        /// </summary>
        public static string SMTPUser
        {
            get
            {
                if (notificationJobsettings == null)
                    return NotificationConfig.SMTPSettings.User;
                else
                    return notificationJobsettings.User;
            }
        }
        /// <summary>
        /// SMTP password if server requires login, else empty
        /// </summary>
        public static string SMTPPassword
        {
            get
            {
                // On the configuration path, decryption and its fallback happen inside
                // SMTPSettings.Password, so the same rules apply to both sources.
                if (notificationJobsettings == null)
                    return NotificationConfig.SMTPSettings.Password;
                else
                {
                    // A null or whitespace password returns string.Empty without attempting
                    // decryption.
                    if (!string.IsNullOrWhiteSpace(notificationJobsettings.Password))
                    {
                        try
                        {
                            return Crypter.decrypt(notificationJobsettings.Password);
                        }
                        catch (Exception ex)
                        {
                            // If decryption fails, the stored value is returned unchanged, so a
                            // plain-text password also works.
                            return notificationJobsettings.Password;
                        }
                    }
                    return string.Empty;
                }
            }
        }
        /// <summary>
        /// SMTP sender in messages montages in bulk
        /// </summary>
        public static string SMTPBulkMerge
        {
            get
            {
                if (notificationJobsettings == null)
                    return NotificationConfig.SMTPSettings.BulkMerge;
                else
                    return notificationJobsettings.BulkMerge;
            }
        }
        /// <summary>
        /// SMTP retries when sending an email
        /// </summary>
        public static int Retries
        {
            get
            {
                if (notificationJobsettings == null)
                    return NotificationConfig.Retries;
                else
                    return notificationJobsettings.Retries;
            }
        }
        /// <summary>
        /// SMTP recipient of the test message
        /// </summary>
        public static string TestRecipient
        {
            get
            {
                if (notificationJobsettings == null)
                    return NotificationConfig.TestRecipient;
                else
                    return notificationJobsettings.TestRecipient;
            }
        }
        /// <summary>
        /// temp directory for Notification service
        /// </summary>
        public static string NotificationTempDir
        {
            get
            {
                if (string.IsNullOrEmpty(notificationTempDir))
                {
                    // The path is built by string concatenation, not Path.Combine. Any separators
                    // therefore have to come from GetTempPath and the two localized directory
                    // names.
                    string tempDirBase = Path.GetTempPath() + _tempDir;
                    if (!Directory.Exists(tempDirBase))
                    {
                        // The base directory is created first, then the subdirectory inside it;
                        // each is created only if it does not already exist.
                        Directory.CreateDirectory(tempDirBase);
                    }
                    string tempDir = tempDirBase +_genericTemporaryDir ;
                    if (!Directory.Exists(tempDir))
                    {
                        DirectoryInfo di = Directory.CreateDirectory(tempDir);
                    }
                    // Cached so that later reads skip the existence checks. If the directory is
                    // deleted afterwards, it is not recreated and file writes into it will fail.
                    notificationTempDir = tempDir;
                }
                return notificationTempDir;
            }
            
        }
     }
}
