/*
 * Contract for sending one notification message to one recipient.
 */
namespace Localization
{
    interface IMailSender
    {
        void Send(Ixvavik.Notification.Recipient recipient, Ixvavik.Notification.Message message, Ixvavik.Notification.ConnTR conn);
    }
}
