using System;
using System.Configuration;
using Cryptography;
using static Localization.ControlString;
namespace Ixvavik.Notification
{
    ///<summary>
    ///Contains settings for Notification SMTP settings.
    ///</summary>
    public class SMTPSettings : ConfigurationElement
    {
        ///<summary>
        ///The SMTP server for sending emails
        ///</summary>
        [ConfigurationProperty("Server", IsRequired = true)]
        public string Server
        {
            get
            {
                return (string)this[_server];
            }
        }
        ///<summary>
        ///The SMTP port for sending emails
        ///</summary>
        [ConfigurationProperty("Port", IsRequired = true)]
        public int Port
        {
            get
            {
                return (int)this[_port];
            }
        }
        ///<summary>
        ///the flag which specifies if to use the SSL encryption
        ///</summary>
        [ConfigurationProperty("EnableSsl", IsRequired = false)]
        public bool EnableSsl
        {
            get
            {
                // EnableSsl is optional and unset means false.
                return (bool)this[_enableSsl];
            }
        }
        ///<summary>
        ///the email address of the sender
        ///</summary>
        [ConfigurationProperty("Sender", IsRequired = true)]
        public string Sender
        {
            get
            {
                return (string)this[_sender];
            }
        }
        ///<summary>The displayed sender name</summary>
        [ConfigurationProperty("SenderName", IsRequired = true)]
        public string SenderName
        {
            get
            {
                return (string)this[_senderName];
            }
        }
        ///<summary>
        ///the SMTP user if server requires login, else empty
        ///</summary>
        [ConfigurationProperty("User", IsRequired = true)]
        public string User
        {
            get
            {
                return (string)this[_user];
            }
        }
        ///<summary>
        ///the SMTP password if server requires login, else empty
        ///</summary>
        [ConfigurationProperty("Password", IsRequired = true)]
        public string Password
        {
            get
            {
                // The property is required, so this value is expected to be non-null; Length would
                // throw on null.
                string password = (string)this[_password];
                // An empty password means no login, and decryption is skipped.
                if (password.Length > 0)
                {
                    try
                    {
                        // Decryption is attempted on every read. The value is not cached.
                        password = Crypter.decrypt(password);
                    }
                    catch (Exception ex)
                    {
                        // If decryption fails, the stored text is treated as a plain-text
                        // password.
                        password = (string)this[_password];
                    }

                }
                return password;
            }
        }

        ///<summary>
        ///SMTP sender in messages montages in bulk
        ///</summary>
        [ConfigurationProperty("BulkMerge", IsRequired = true)]
        public string BulkMerge
        {
            get
            {
                return (string)this[_bulkMerge];
            }
        }
    }
}
