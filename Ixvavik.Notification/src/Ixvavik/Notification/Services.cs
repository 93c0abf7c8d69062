using System;
using System.Collections.Generic;
using System.Linq;

using Nornenia.API;
using log4net;

namespace Ixvavik.Notification
{
    /// <summary>
    /// This class contains static public methods that can be used to add notification messages to the database queue
    /// </summary>
    public class Services
    {
        public Services() { }

        #region Recipient

        /// <summary>
        /// Allows to add extra information to the notification method. Wraps the services within a message.
        /// </summary>
        public static Guid Send(string senderName, string senderAddress, string source, string[] objectIds,
                                string recipientId, string recipientName, string recipientAddress, AddressType recipientType,
                                string title, string body, MessageFormat format, Priority priority,
                                DateTime delivery, Reoccurrence reoccurrence, DateTime expiration)
        {
            // The guard skips building the format arguments when debug logging is off. objectIds
            // is an array, so the log shows its type name, not its items.
            if (Factory.log.IsDebugEnabled)
            {
                Factory.log.DebugFormat("SendExtended called. " +
                    "senderName: {0}, senderAddress: {1}, source: {2}, objectIds: {3}, recipientId: {4}, recipientName: {5}, " +
                    "recipientAddress: {6}, title: {7}, format: {8}, priority: {9}, delivery: {10}, reoccurrence: {11}, expiration: {12}",
                    senderName, senderAddress, source, objectIds, recipientId, recipientName, recipientAddress, recipientType,
                    title, format, priority, delivery, reoccurrence, expiration);
            }

            try
            {
                // Wraps the single address in a one-element array so every overload goes through
                // the same Factory.Send path.
                return Factory.Send(senderName, senderAddress, source, objectIds, 
                                    new Recipient[] { new Recipient(recipientId, recipientName, recipientAddress, recipientType)}, 
                                    title, body, format, priority, delivery, reoccurrence, expiration);
            }
            catch (Exception ex)
            {
                Factory.log.Error("SendExtended failed. ", ex);
                // Rethrows after logging so callers still get the original exception and stack
                // trace.
                throw;
            }
        }
        #endregion

        /// <summary>
        /// Recipients arrive as one delimited string. A null recipients or attachments throws
        /// before the try block only in the debug path, and inside it otherwise.
        /// </summary>
        public static Guid SendWithAttachment(string senderName, string senderAddress, string source,
                                string recipients,
                                string title, string body,
                                string[] attachments)
        {
            if (Factory.log.IsDebugEnabled)
            {
                Factory.log.DebugFormat("SendWithAttachment called. " +
                    "senderName: {0}, senderAddress: {1}, source: {2}, recipients: {3}, " +
                    "title: {4}, attachments: {5}",
                    senderName, senderAddress, source, recipients,
                    title, string.Join("|",attachments));
            }

            try
            {
                // Both ',' and ';' split the list. Empty pieces are dropped, so "a@x;;b@x," gives
                // two recipients. Whitespace around an address is kept, and duplicates are not
                // removed.
                var _recipients = recipients.Split(new char[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries);
                var _recipientsCollection = new List<Recipient>();

                foreach(var _recipient in _recipients)
                {
                    // The raw address string also serves as Id and Name, since no lookup is done
                    // here.
                    _recipientsCollection.Add(new Recipient(_recipient, _recipient, _recipient, AddressType.SMTP));
                }

                // Always HTML at Medium priority, due now, sent once, with DateTime.MaxValue as
                // expiration, while the other overloads pass DateTime.MinValue.
                return Factory.Send(senderName, senderAddress, source, new string[] { }, _recipientsCollection.ToArray(),
                                    title, body, MessageFormat.HTML, Priority.Medium, DateTime.Now, Reoccurrence.Once, DateTime.MaxValue, attachments);
            }
            catch (Exception ex)
            {
                Factory.log.Error("SendExtended failed. ", ex);
                throw;
            }
        }

        #region Email as HTML
        /// <summary>
        /// Convenient method to add an email to the send queue. The sendername and senderaddress are read from the database.
        /// Content type is HTML.
        /// </summary>
        /// <param name="recipientId">Id of the recipient that will receive the e-mail.</param>
        /// <param name="source">Gives information about the source application/service that sends the e-mail.</param>
        /// <param name="recipientName">Name of the recipient that will receive the e-mail.</param>
        /// <param name="recipientAddress">E-mail address of the recipient that will receive the e-mail.</param>
        /// <param name="title">Subject of the e-mail.</param>
        /// <param name="body">Content of the e-mail.</param>
        /// <param name="priority">Priority of the e-mail.</param>
        /// <param name="delivery">Time and date when the e-mail must be delivered.</param>
        /// <returns>Guid of the message that was queued in the database. This guid can be used to remove the message from the queue.</returns>
        public static Guid SendEmailAsHtml(string senderName, string senderAddress,
                                            string source, string recipientId, string recipientName, string recipientAddress,
                                            string title, string body, Priority priority, DateTime delivery)
        {
            if (Factory.log.IsDebugEnabled)
            {
                Factory.log.DebugFormat("SendEmailHtml called. " +
                    "senderName: {0}, senderAddress: {1}, source: {2}, recipientId: {3}, recipientName: {4}, " +
                    "recipientAddress: {5}, title: {6}, priority: {7}, delivery: {8}",
                    senderName, senderAddress, source, recipientId, recipientName, recipientAddress, title, priority, delivery);
            }

            try
            {
                // objectIds is passed as null here, not as an empty array like in
                // SendWithAttachment.
                return Factory.Send(senderName, senderAddress, source, null,
                                    new Recipient[] { new Recipient(recipientId, recipientName, recipientAddress, AddressType.SMTP) }, title, body, 
                                    MessageFormat.HTML, priority, delivery, Reoccurrence.Once, DateTime.MinValue);
            }
            catch (Exception ex)
            {
                Factory.log.Error("SendEmailHtml failed. " , ex);
                throw;
            }
        }

        /// <summary>
        /// Convenient method to add an email to the send queue. The sendername and senderaddress are read from the database.
        /// Content type is text.
        /// </summary>
        /// <param name="recipientId">Id of the recipient that will receive the e-mail.</param>
        /// <param name="source">Gives information about the source application/service that sends the e-mail.</param>
        /// <param name="recipientName">Name of the recipient that will receive the e-mail.</param>
        /// <param name="recipientAddress">E-mail address of the recipient that will receive the e-mail.</param>
        /// <param name="title">Subject of the e-mail.</param>
        /// <param name="body">Content of the e-mail.</param>
        /// <param name="priority">Priority of the e-mail.</param>
        /// <param name="delivery">Time and date when the e-mail must be delivered.</param>
        /// <returns>Guid of the message that was queued in the database. This guid can be used to remove the message from the queue.</returns>
        public static Guid SendEmailAsText(string senderName, string senderAddress,
                                            string source, string recipientId, string recipientName, string recipientAddress,
                                            string title, string body, Priority priority, DateTime delivery)
        {
            if (Factory.log.IsDebugEnabled)
            {
                Factory.log.DebugFormat("SendEmailHtml called. " +
                    "senderName: {0}, senderAddress: {1}, source: {2}, recipientId: {3}, recipientName: {4}, " +
                    "recipientAddress: {5}, title: {6}, priority: {7}, delivery: {8}",
                    senderName, senderAddress, source, recipientId, recipientName, recipientAddress, title, priority, delivery);
            }

            try
            {
                return Factory.Send(senderName, senderAddress, source, null, 
                                    new Recipient[] { new Recipient(recipientId, recipientName, recipientAddress, AddressType.SMTP) }, title, body, 
                                    MessageFormat.Text, priority, delivery, Reoccurrence.Once, DateTime.MinValue);
            }
            catch (Exception ex)
            {
                Factory.log.Error("SendEmailText failed. ", ex);
                throw;
            }
        }

        /// <summary>
        /// Convenient method to add an email to the send queue. The sendername and senderaddress are read from the database.
        /// Content type is HTML.
        /// </summary>
        /// <param name="source">Gives information about the source application/service that sends the e-mail.</param>
        /// <param name="recipients">All the recipient to which the e-mail will be sent.</param>
        /// <param name="title">Subject of the e-mail.</param>
        /// <param name="body">Content of the e-mail.</param>
        /// <param name="priority">Priority of the e-mail.</param>
        /// <param name="delivery">Time and date when the e-mail must be delivered.</param>
        /// <returns>Guid of the message that was queued in the database. This guid can be used to remove the message from the queue.</returns>
        public static Guid SendEmailsAsHtml(string senderName, string senderAddress,
                                            string source, Recipient[] recipients,
                                            string title, string body, Priority priority, DateTime delivery)
        {
            if (Factory.log.IsDebugEnabled)
            {
                Factory.log.DebugFormat("SendEmailHtml called. " +
                    "senderName: {0}, senderAddress: {1}, source: {2}, " +
                    "title: {3}, priority: {4}, delivery: {5}",
                    senderName, senderAddress, source, title, priority, delivery);

                // Runs only when debug is enabled. A null recipients array then throws outside the
                // try block, so it is not logged as a failure.
                for (var i = 0; i < recipients.Length; i++)
				    Factory.log.DebugFormat("Recipient {0}: {1} - {2} - {3} - {4}", i, 
                                            recipients[i].Id, recipients[i].Name, recipients[i].Address, recipients[i].AddressType);
            }

            try
            {
                return Factory.Send(senderName, senderAddress, source, null, recipients, title, body, MessageFormat.HTML, priority,
                                    delivery, Reoccurrence.Once, DateTime.MinValue);
            }
            catch (Exception ex)
            {
                Factory.log.Error("SendEmailHtml failed. ", ex);
                throw;
            }
        }

        /// <summary>
        /// Convenient method to add an email to the send queue. The sendername and senderaddress are read from the database.
        /// Content type is HTML.
        /// </summary>
        /// <param name="source">Gives information about the source application/service that sends the e-mail.</param>
        /// <param name="recipients">All the recipient to which the e-mail will be sent.</param>
        /// <param name="title">Subject of the e-mail.</param>
        /// <param name="body">Content of the e-mail.</param>
        /// <param name="priority">Priority of the e-mail.</param>
        /// <param name="delivery">Time and date when the e-mail must be delivered.</param>
        /// <returns>Guid of the message that was queued in the database. This guid can be used to remove the message from the queue.</returns>
        public static Guid SendEmailsByIdAsHtml(string senderName, string senderAddress,
                                            string source, RecipientById[] recipients,
                                            string title, string body, Priority priority, DateTime delivery)
        {
            if (Factory.log.IsDebugEnabled)
            {
                Factory.log.DebugFormat("SendEmailHtml called. " +
                    "senderName: {0}, senderAddress: {1}, source: {2}, " +
                    "title: {3}, priority: {4}, delivery: {5}",
                    senderName, senderAddress, source, title, priority, delivery);

                for (var i = 0; i < recipients.Length; i++)
                    Factory.log.DebugFormat("Recipient {0}: {1} - {2}", i,
                                            recipients[i].Id, recipients[i].RecipientType.ToString());
            }

            try
            {
                var recips = new List<Recipient>();
                // Each id is resolved one at a time through the user module. If one lookup throws,
                // nothing is queued for any recipient.
                foreach (var recipient in recipients)
                {
                    switch (recipient.RecipientType)
                    {
                        // A person's address is the user's EmailAddress. user.Id.Value throws when
                        // the user has no id.
                        case RecipientType.User:
                            var user = workplace.server.usermodule.UserModule.GetServices().GetNorneniaUser(recipient.Id);
                            recips.Add(new Recipient(user.Id.Value.ToString(), user.Name, user.EmailAddress, AddressType.SMTP, recipient.RecipientType, recipient.Id));
                            break;

                        case RecipientType.Group:
                            // The double cast through object goes around compile-time type
                            // checking. If the returned object is not a Nornenia4Group, it throws
                            // InvalidCastException at run time.
                            var group = (workplace.AccessControlCommon.Nornenia4Group)(object)workplace.server.usermodule.UserModule.GetServices().GetGroup(recipient.Id);
                            // A group becomes one recipient with the group's own e-mail address,
                            // not one per member.
                            recips.Add(new Recipient(((workplace.AccessControlCommon.UserGroup)group).ID.ToString(), group.GroupName, group.Email, AddressType.SMTP, recipient.RecipientType, recipient.Id));
                            break;
                    }
                }
                // Recipient types other than Person and Group are skipped without notice. The
                // message is still queued if the list ends up empty.
                return Factory.Send(senderName, senderAddress, source, null, recips.ToArray(), title, body, MessageFormat.HTML, priority,
                                    delivery, Reoccurrence.Once, DateTime.MinValue);
            }
            catch (Exception ex)
            {
                Factory.log.Error("SendEmailHtml failed. ", ex);
                throw;
            }
        }
        
        /// <summary>
        /// Convenient method to add an email to the send queue. The sendername and senderaddress are read from the database.
        /// Content type is HTML.
        /// </summary>
        /// <param name="source">Gives information about the source application/service that sends the e-mail.</param>
        /// <param name="recipients">All the recipient to which the e-mail will be sent.</param>
        /// <param name="title">Subject of the e-mail.</param>
        /// <param name="body">Content of the e-mail.</param>
        /// <param name="priority">Priority of the e-mail.</param>
        /// <param name="delivery">Time and date when the e-mail must be delivered.</param>
        ///<param name="reoccurrence">Defines the frequency that this e-mail is delivered.</param>
        /// <returns>Guid of the message that was queued in the database. This guid can be used to remove the message from the queue.</returns>
        public static Guid SendEmailsAsHtmlReoccurring(string senderName, string senderAddress,
                                            string source, Recipient[] recipients,
                                            string title, string body, Priority priority, DateTime delivery, Reoccurrence reoccurrence)
        {
            if (Factory.log.IsDebugEnabled)
            {
                Factory.log.DebugFormat("SendEmailHtml called. " +
                    "senderName: {0}, senderAddress: {1}, source: {2}, " +
                    "title: {3}, priority: {4}, delivery: {5}, reoccurrence: {6}",
                    senderName, senderAddress, source, title, priority, delivery, reoccurrence);

                for (var i = 0; i < recipients.Length; i++)
                    Factory.log.DebugFormat("Recipient {0}: {1} - {2} - {3} - {4}", i,
                        recipients[i].Id, recipients[i].Name, recipients[i].Address, recipients[i].AddressType);
            }

            try
            {
                // Same as SendEmailsAsHtml except that the given reoccurrence is passed through in
                // place of Once.
                return Factory.Send(senderName, senderAddress, source, null, recipients, title, body, MessageFormat.HTML, priority,
                                    delivery, reoccurrence, DateTime.MinValue);
            }
            catch (Exception ex)
            {
                Factory.log.Error("SendEmailHtml failed. ", ex);
                throw;
            }
        }
        #endregion

        #region Email as Text
        /// <summary>
        /// Convenient method to add an email to the send queue. The sendername and senderaddress are read from the database.
        /// Content type is plain text.
        /// </summary>
        /// <param name="source">Gives information about the source application/service that sends the e-mail.</param>
        /// <param name="recipients">All the recipient to which the e-mail will be sent.</param>
        /// <param name="title">Subject of the e-mail.</param>
        /// <param name="body">Content of the e-mail.</param>
        /// <param name="priority">Priority of the e-mail.</param>
        /// <param name="delivery">Time and date when the e-mail must be delivered.</param>
        /// <returns>Guid of the message that was queued in the database. This guid can be used to remove the message from the queue.</returns>
        public static Guid SendEmailsAsText(string senderName, string senderAddress,
                                            string source, EmailRecipient[] recipients,
                                            string title, string body, Priority priority, DateTime delivery)
        {
            if (Factory.log.IsDebugEnabled)
            {
                Factory.log.DebugFormat("SendEmailHtml called. " + 
                    "senderName: {0}, senderAddress: {1}, source: {2}, " +
                    "title: {3}, priority: {4}, delivery: {5}",
                    senderName, senderAddress, source, title, priority, delivery);

                for (var i = 0; i < recipients.Length; i++)
				    Factory.log.DebugFormat("Recipient {0}: {1} - {2} - {3} - {4}", i, 
                            recipients[i].Id, recipients[i].Name, recipients[i].Address, recipients[i].AddressType);
            }

            try
            {
                // EmailRecipient derives from Recipient, so the array is passed on unchanged
                // through array covariance.
                return Factory.Send(senderName, senderAddress, source, null, recipients, title, body, 
                                    MessageFormat.Text, priority, delivery, Reoccurrence.Once, DateTime.MinValue);
            }
            catch (Exception ex)
            {
                Factory.log.Error("SendEmailText failed. ", ex);
                throw;
            }
        }
        /// <summary>
        /// Convenient method to add an email to the send queue. The sendername and senderaddress are read from the database.
        /// Content type is plain text.
        /// </summary>
        /// <param name="source">Gives information about the source application/service that sends the e-mail.</param>
        /// <param name="recipients">All the recipient to which the e-mail will be sent.</param>
        /// <param name="title">Subject of the e-mail.</param>
        /// <param name="body">Content of the e-mail.</param>
        /// <param name="priority">Priority of the e-mail.</param>
        /// <param name="delivery">Time and date when the e-mail must be delivered.</param>
        ///<param name="reoccurrence">Defines the frequency that this e-mail is delivered.</param>
        /// <returns>Guid of the message that was queued in the database. This guid can be used to remove the message from the queue.</returns>
        public static Guid SendEmailsAsTextReoccurring(string senderName, string senderAddress,
                                            string source, EmailRecipient[] recipients,
                                            string title, string body, Priority priority, DateTime delivery, Reoccurrence reoccurrence)
        {
            if (Factory.log.IsDebugEnabled)
            {
                Factory.log.DebugFormat("SendEmailText called. " +
                    "senderName: {0}, senderAddress: {1}, source: {2}, " +
                    "title: {3}, priority: {4}, delivery: {5}, reoccurrence: {6}",
                    senderName, senderAddress, source, title, priority, delivery, reoccurrence);

                for (var i = 0; i < recipients.Length; i++)
                    Factory.log.DebugFormat("Recipient {0}: {1} - {2} - {3} - {4}", i,
                            recipients[i].Id, recipients[i].Name, recipients[i].Address, recipients[i].AddressType);
            }

            try
            {
                return Factory.Send(senderName, senderAddress, source, null, recipients, title, body,
                                    MessageFormat.Text, priority, delivery, reoccurrence, DateTime.MinValue);
            }
            catch (Exception ex)
            {
                Factory.log.Error("SendEmailText failed. ", ex);
                throw;
            }
        }
        #endregion

        #region Delete
        /// <summary>
        /// Removes a message from the send queue.
        /// </summary>
        /// <param name="messageId">The GUID of the message to remove. This GUID is returned by the Send methods.</param>
        public static void Delete(Guid messageId)
        {
            try
            {
                // Removes the queued message by the Guid returned from a Send call. The info log
                // runs only if Delete returns without throwing.
                Message.Delete(messageId);
                Factory.log.InfoFormat("Message deleted. Id: {0}", messageId.ToString());
            }
            catch (Exception ex)
            {
                Factory.log.Error("Delete failed. ", ex);
                throw;
            }
        }
        #endregion

        /// <summary>
        /// Wraps Delivery.GetUpcoming in a new List. The window is given in whole minutes; for
        /// example, 90 gives a TimeSpan of 1 hour 30 minutes.
        /// </summary>
        public static List<Delivery> GetDeliveriesUpcoming(string userId, int timespanInMinutes)
        {
            try
            {
                // TimeSpan(0, m, 0) accepts negative values and values of 60 or more, so the
                // window is never clamped here.
                return new List<Delivery>(
                    Delivery.GetUpcoming(userId, new TimeSpan(0, timespanInMinutes, 0)));
            }
            catch (Exception ex)
            {
                Factory.log.Error("GetDeliveriesUpcoming failed. ", ex);
                throw;
            }
        }
    }
}
