/*
 * Builds one email per call for a notification recipient and sends it through SmtpClient, using
 * the SMTP settings from NotificationConfigurationManager. A user recipient, or the test address
 * when one is configured, goes in To. A group is expanded into CC addresses of its members that
 * have an email, and notification users are created for any missing members. Recipient
 * placeholders in the title and body are filled in, the priority is mapped, and stored attachments
 * are read through the same connection. Afterwards each collected group member's delivery outcome
 * is recorded, whether or not the send succeeded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Mail;
using System.Net.Mime;
using System.Reflection;
using System.Data;

using log4net;

using Nornenia.DB; using static Nornenia.DB.DBAccess;
using Nornenia.API;
using Nornenia.Common;
using Ixvavik.Notification;
using workplace.AccessControlCommon;
using workplace.server.usermodule;
using Cryptography;

namespace Localization
{
    /// <summary>
    /// Holds no instance state; the only shared state is the static logger and priority map, so one
    /// instance can serve repeated Send calls.
    /// </summary>
    internal class MailSender : IMailSender
    {
        static ILog _log = LogManager.GetLogger(typeof(MailSender));
        /// <summary>
        /// Only Low, Medium, High and Immediately are keys. Lowest and Normal have the same values
        /// as Low and Medium, so they resolve too. DoNotNotify (0) has no entry.
        /// </summary>
        private static Dictionary<Ixvavik.Notification.Priority, MailPriority> _MapPriorities = null;

        /// <summary>
        /// Runs once before first use: it fills the priority map and logs the SMTP settings,
        /// printing asterisks for a non-empty password so the password itself is never logged.
        /// </summary>
        static MailSender()
        {
            _MapPriorities = new Dictionary<Ixvavik.Notification.Priority, MailPriority>();
            _MapPriorities.Add(Ixvavik.Notification.Priority.Low, MailPriority.Low);
            _MapPriorities.Add(Ixvavik.Notification.Priority.Medium, MailPriority.Normal);
            _MapPriorities.Add(Ixvavik.Notification.Priority.High, MailPriority.High);
            _MapPriorities.Add(Ixvavik.Notification.Priority.Immediately, MailPriority.High);

            _log.InfoFormat("SMTP Server: {0}", NotificationConfigurationManager.SMTPServer);
            _log.InfoFormat("SMTP User: {0}", NotificationConfigurationManager.SMTPUser);
            _log.InfoFormat("SMTP Password: {0}", string.IsNullOrEmpty(NotificationConfigurationManager.SMTPPassword) ? "" : "********");
            _log.InfoFormat("SMTP Port: {0}", NotificationConfigurationManager.SMTPPort);
            _log.InfoFormat("SMTP EnableSsl: {0}", NotificationConfigurationManager.SMTPEnableSsl);
            _log.InfoFormat("SMTP Sender: {0}", NotificationConfigurationManager.SMTPSender);
            _log.InfoFormat("SMTP Sender DisplayName: {0}", NotificationConfigurationManager.SMTPSenderName);
        }

        public MailSender()
        {
        }

        public void Send(Recipient recipient, Message message, ConnTR conn)
        {
            // Ids of group members that received a CC address. Only these are updated in the
            // finally block, so a single-user recipient is never marked here.
            List<int> users = new List<int>();
            using (MailMessage mail = new MailMessage())
            {
                // Comma-separated display names of group members. It stays empty for user
                // recipients, which leaves any %RECIPIENTS% placeholder untouched. For example,
                // two members shown as X and Y give "X, Y".
                string recipients = "";
                UserDetails ud = null;
                // Default value for the recipient placeholders; it is replaced by the directory
                // display name when the user or group lookup succeeds.
                string name = recipient.Name;
                _log.DebugFormat("Message recipient: {0}, {1}, {2}", recipient.Name, recipient.Address, recipient.Id);

                // A configured test recipient overrides both recipient types. The mail goes only
                // to that address, the display name is still looked up under the real recipient
                // name, and group members are not expanded.
                if (!string.IsNullOrEmpty(NotificationConfigurationManager.TestRecipient))
                {
                    _log.InfoFormat("Email recipient will be redirected to {0}");
                    mail.To.Add(new MailAddress(NotificationConfigurationManager.TestRecipient, recipient.Name));
                    ud = Manager.FindUserDetailsByName(recipient.Name, null, null);
                    if (ud != null)
                        name = ud.DisplayName;
                }
                else if (recipient.RecipientType == RecipientType.User)
                {
                    mail.To.Add(new MailAddress(recipient.Address, recipient.Name));
                    ud = Manager.FindUserDetailsByName(recipient.Name, null, null);
                    if (ud != null)
                        name = ud.DisplayName;
                }
                else if (recipient.RecipientType == RecipientType.Group)
                {
                    // iterate over group users and send to each cc
                    foreach (UserDetails gud in UserModule.GetServices().GetAllGroupUserMembers(recipient.ExternalId))
                    {
                        // Members without an email are logged and skipped, so they are not CC'd,
                        // created or marked delivered.
                        if (!string.IsNullOrEmpty(gud.Email))
                        {
                            mail.CC.Add(new MailAddress(gud.Email, gud.FullName));
                            if (!String.IsNullOrEmpty(recipients))
                                recipients += ", ";
                            recipients += gud.DisplayName;
                            // Members not yet known by external id are created first, so their
                            // delivery state can be updated in the finally block.
                            if (!Ixvavik.Notification.User.ExistsByExternalId(conn, gud.Id))
                            {
                                Ixvavik.Notification.User gnotuser = Ixvavik.Notification.User.Create(conn, gud.Id.ToString(), gud.Name, gud.Email, Ixvavik.Notification.RecipientType.User, gud.Id);
                            }
                            // A member listed twice by the group service is still recorded only
                            // once.
                            if (!users.Contains(gud.Id))
                                users.Add(gud.Id);
                        }
                        else
                        {
                            _log.ErrorFormat("User {0} does not have email address.", gud.FullName);
                        }
                    }
                    // The group name is looked up again to get its display name. If the service
                    // returns any other type, the cast throws InvalidCastException.
                    Nornenia4Group group = (Nornenia4Group)UserModule.GetServices().FindGroup(recipient.Name);

                    if (group != null)
                        name = group.displayName;
                }
                   

                // The message's sender address and name each override the configured default on
                // their own; an empty field falls back to its own default.
                mail.From = new MailAddress(
                    string.IsNullOrEmpty(message.SenderAddress) ? NotificationConfigurationManager.SMTPSender : message.SenderAddress,
                    string.IsNullOrEmpty(message.SenderName) ? NotificationConfigurationManager.SMTPSenderName : message.SenderName);

                // %RECIPIENT% and %RECIPIENTNAME% both become the same name, and neither longer
                // token contains "%RECIPIENT%", so the replacement order does not matter. For
                // example, "Hello %RECIPIENT%" sent to group display name Sales gives "Hello
                // Sales".
                string subject = message.Title.Replace(@"%RECIPIENT%", name);
                subject = subject.Replace(@"%RECIPIENTNAME%", name);
                if (!string.IsNullOrEmpty(recipients))
                    subject = subject.Replace(@"%RECIPIENTS%", recipients);
                mail.Subject = subject;
                _log.DebugFormat("Email sender: {0}, {1}", mail.From.DisplayName, mail.From.Address);
                _log.DebugFormat("Email subject line: {0}", mail.Subject);

                string body = message.Body.Replace(@"%RECIPIENT%", name);
                body = body.Replace(@"%RECIPIENTNAME%", name);
                if (!string.IsNullOrEmpty(recipients))
                    body = body.Replace(@"%RECIPIENTS%", recipients);
                mail.Body = body;

                mail.IsBodyHtml = message.Format == MessageFormat.HTML;

                // A priority with no map entry throws KeyNotFoundException here, before anything
                // is sent.
                mail.Priority = _MapPriorities[message.Priority];

                // Add the attachments
                if (message.HasAttachments)
                {
                    // Attachment rows are fetched by message id on the same connection that the
                    // delivery updates use.
                    using (NorneniaDBCommand cmd = Ixvavik.Notification.DataAccess.CmdGetAttachments(conn))
                    {
                        cmd.SetParamValue("pId", message.Id);
                        using (IDataReader dr = cmd.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                long attid = dr.ConvertValue<long>("attid");
                                string filename = dr.GetValue<string>("filename");
                                byte[] attachment = dr.ConvertValue<byte[]>("attachment");

                                Ixvavik.Notification.Attachment attachfile = new Ixvavik.Notification.Attachment(attid, filename, attachment);
                                // DownloadAttachment returns a file path. The file is attached as
                                // application/octet-stream, and its creation, write and access
                                // times are copied into the disposition.
                                string path = attachfile.DownloadAttachment();
                                System.Net.Mail.Attachment att = new System.Net.Mail.Attachment(path, MediaTypeNames.Application.Octet);
                                ContentDisposition disposition = att.ContentDisposition;
                                disposition.CreationDate = System.IO.File.GetCreationTime(path);
                                disposition.ModificationDate = System.IO.File.GetLastWriteTime(path);
                                disposition.ReadDate = System.IO.File.GetLastAccessTime(path);
                                mail.Attachments.Add(att);
                            }
                        }
                    }
                }

                // Create the mail server reference:
                // If there's no user/password then we're going to try using default network credentials.

                SmtpClient client = new SmtpClient();
                client.Host = NotificationConfigurationManager.SMTPServer;
                client.Port = NotificationConfigurationManager.SMTPPort;
                client.EnableSsl = NotificationConfigurationManager.SMTPEnableSsl;
                _log.Debug(String.Format("Email EnableSsl: {0}", client.EnableSsl));
                // Credentials are always set explicitly: the process's default network credentials
                // when no SMTP user is configured, otherwise the configured user and password.
                client.UseDefaultCredentials = false;
                if (String.IsNullOrEmpty(NotificationConfigurationManager.SMTPUser))
                {
                    client.Credentials = CredentialCache.DefaultNetworkCredentials;
                }
                else
                {
                    client.Credentials = new NetworkCredential(NotificationConfigurationManager.SMTPUser, NotificationConfigurationManager.SMTPPassword);
                }

                // Only an SmtpException sets this flag. Any other exception still runs the finally
                // block with the flag false.
                bool smtpException = false;
                try
                {
                    // Reflection into SmtpClient's private transport: the second entry of its
                    // authentication module array is overwritten with the third, so that module is
                    // tried in place of the original one. This depends on private field names and
                    // array order, and fi or fi2 is null if they differ, failing before any mail
                    // is sent. Mono's SmtpClient has no field "transport" (nor these modules), so
                    // under Mono the mail is sent without the swap.
                    if (Type.GetType("Mono.Runtime") == null)
                    {
                    FieldInfo fi = client.GetType().GetField("transport", BindingFlags.Instance | BindingFlags.NonPublic);
                    FieldInfo fi2 = fi.GetValue(client).GetType().GetField("authenticationModules", BindingFlags.Instance | BindingFlags.NonPublic);
                    Array oarr = (Array)fi2.GetValue(fi.GetValue(client));
                    oarr.SetValue(oarr.GetValue(2), 1);
                    }

                    client.Send(mail);
                }
                catch (SmtpException ex)
                {
                    // The error is rethrown as a plain Exception that carries the inner message
                    // when there is one, otherwise the outer message, followed by the status code
                    // name, for example "...(SMTP Status Code: MailboxBusy)".
                    smtpException = true;
                    if (ex.InnerException != null)
                        throw new Exception(ex.InnerException.Message + "(SMTP Status Code: " + ex.StatusCode.ToString() + ")");
                    else
                        throw new Exception(ex.Message + "(SMTP Status Code: " + ex.StatusCode.ToString() + ")");
                }
                finally
                {
                    // Runs after both success and failure and records the outcome for every
                    // collected group member.
                    foreach (int uid in users)
                        Ixvavik.Notification.User.UpdateDelivered(conn, uid, smtpException);
                }

            }
        }
    }
}
