using System.Configuration;
using System.Xml.Serialization;
using System.CodeDom;
using System.Net.NetworkInformation;
using static Localization.ControlString;
namespace Ixvavik.Notification
{
   /// <summary>
   /// Contains settings for Notification SMTP settings.
   /// </summary>
    public class NotificationConfiguration : ConfigurationSection
   {
      /// <summary>
      /// Name of section in configuration file
      /// </summary>
      public static string SectionName = _notificationSettings;

      /// <summary>
      /// the SMTP retries when sending an email.
      /// </summary>
      [ConfigurationProperty ( "Retries", IsRequired = false )]
      public int Retries
      {
         get
         {
            // Retries is not required. When it is absent, the configuration system's default for
            // int, 0, is cast here.
            return ( int ) this[_retries];
         }
      }

      /// <summary>
      /// the SMTP recipient of the test message
      /// </summary>
      [ConfigurationProperty ( "TestRecipient", IsRequired = false )]
      public string TestRecipient
      {
         get
         {
            // ToString throws if the indexer yields null for an unset TestRecipient.
            return this[_testRecipient].ToString();
         }
      }
      /// <summary>
      /// SMTP setting
      /// </summary>
      [ConfigurationProperty ( "SMTPSettings", IsRequired = true )]
      public SMTPSettings SMTPSettings
      {
         get
         {
            // The section requires this element, so loading a section without SMTPSettings fails
            // during configuration parsing.
            return ( SMTPSettings ) this[_sMTPSettings];
         }
      }

   }
   /// <summary>
   /// object containing all parameters for job except messages
   /// </summary>
   public class NotificationJobSettings
   {
      private int retries;
      private string testRecipient;
      private string server;
      private int port;
      private bool enableSsl;
      private string sender;
      private string senderName;
      private string user;
      private string password;
      private string bulkMerge;

      /// <summary>
      /// NotificationJobSettings
      /// </summary>
      public NotificationJobSettings()
      {
      }

      /// <summary>
      /// the SMTP retries when sending an email.
      /// </summary>
      public int Retries
      {
         get
         {
            return this.retries;
         }
         set
         {
            this.retries = value;
         }
      }
      /// <summary>
      /// the SMTP recipient of the test message
      /// </summary>
      public string TestRecipient
      {
         get
         {
            return this.testRecipient;
         }
         set
         {
            this.testRecipient = value;
         }
      }
      /// <summary>
      /// the SMTP server for sending emails
      /// </summary>
      public string Server
      {
         get
         {
            return this.server;
         }
         set
         {
            this.server = value;
         }
      }
      /// <summary>
      /// the SMTP port for sending emails
      /// </summary>
      public int Port
      {
         get
         {
            return this.port;
         }
         set
         {
            this.port = value;
         }
      }
      /// <summary>
      /// the flag which specifies if to use the SSL encryption
      /// </summary>
      public bool EnableSsl
      {
         get
         {
            return this.enableSsl;
         }
         set
         {
            this.enableSsl = value;
         }
      }
      /// <summary>
      /// the email address of the sender
      /// </summary>
      public string Sender
      {
         get
         {
            return this.sender;
         }
         set
         {
            this.sender = value;
         }
      }
      /// <summary>
      /// The displayed sender name
      /// </summary>
      public string SenderName
      {
         get
         {
            return this.senderName;
         }
         set
         {
            this.senderName = value;
         }
      }
      /// <summary>
      /// the SMTP user if server requires login, else empty
      /// </summary>
      public string User
      {
         get
         {
            return this.user;
         }
         set
         {
            this.user = value;
         }
      }
      /// <summary>
      /// the SMTP password if server requires login, else empty
      /// </summary>
      public string Password
      {
         get
         {
            return this.password;
         }
         // Expected to hold the encrypted form, because
         // NotificationConfigurationManager.SMTPPassword tries to decrypt it before use.
         set
         {
            this.password = value;
         }
      }
      /// <summary>
      /// SMTP sender in messages montages in bulk
      /// </summary>
      public string BulkMerge
      {
         get
         {
            return this.bulkMerge;
         }
         set
         {
            this.bulkMerge = value;
         }
      }
   }
}
