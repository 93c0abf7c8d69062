namespace Ixvavik.Notification
{
    /// <summary>
    /// Table of the object ids a message refers to (one ';'-joined list per message), written by
    /// Factory.Send with plain SQL. See schema/210_notification.sql.
    /// </summary>
    public static partial class MessageObjectGateway
    {
        public const string TABLENAME = "MESSAGEOBJECTS";
        public const string COL_ID = "IDMESSAGE";
        public const string COL_OBJECTIDLIST = "OBJECTIDLIST";
    }
}
