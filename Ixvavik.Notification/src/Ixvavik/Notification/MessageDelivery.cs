namespace Ixvavik.Notification
{
    /// <summary>
    /// Parameter names of the delivery insert (DataAccess.CmdCreateDelivery, INSERT_DELIVERY), as it
    /// declares them: the delivery date (pExpireDate) and the notification user (address) the delivery
    /// goes to (pNotificationSourceId).
    /// </summary>
    public static partial class MessageDelivery
    {
        public const string PAR_DELIVEREDDATE = "pExpireDate";
        public const string PAR_ADDRESS_ID = "pNotificationSourceId";
    }
}
