namespace Ixvavik.Notification
{
    /// <summary>
    /// Columns of a notification user as GET_USERS returns them; the same names as the user columns
    /// of the delivery rows read by Delivery.ReadDeliveries.
    /// </summary>
    public static partial class UserGateway
    {
        public const string COL_ID = "ID_USER";
        public const string COL_GUID = "ID_TEXT";
        public const string COL_NAME = "NAME";
        public const string COL_EMAIL = "EMAIL";
        public const string COL_RECIPIENTTYPE = "TYPE";
        public const string COL_EXTERNALID = "ID_EXTERNAL";
        public const string COL_DELIEVEDMESSAGES = "MESSAGES_DELIVERED";
        public const string COL_ERRORMESSAGES = "MESSAGES_ERRONEOUS";
    }
}
