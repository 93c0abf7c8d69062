namespace Ixvavik.Notification
{
    /// <summary>
    /// Parameter names of the delivery insert (DataAccess.CmdCreateDelivery, INSERT_DELIVERY): the
    /// delivery date and the notification user (address) the delivery goes to.
    /// </summary>
    public static partial class MessageDelivery
    {
        public const string PAR_DELIVEREDDATE = "pDeliveredDate";
        public const string PAR_ADDRESS_ID = "pAddressId";
    }
}
