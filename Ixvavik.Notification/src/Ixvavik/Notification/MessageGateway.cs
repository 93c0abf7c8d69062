namespace Ixvavik.Notification
{
    /// <summary>
    /// Parameter names of the message insert (DataAccess.CmdCreateMessage, INSERT_MESSAGE) and of the
    /// message id that CmdCreateDelivery and CmdAddAttachment take: the names CmdCreateMessage declares.
    /// Where its name does not tell the value, the value is the constant's: the expiration date goes in
    /// pStatusChangedTime, format, priority and reoccurrence in pStatus, pRetryCount and pServerId, the
    /// sender's address and name in pExceptionLog and pLastStatePath, the source id in pType.
    /// </summary>
    public static partial class MessageGateway
    {
        public const string PAR_ID = "pId";
        public const string PAR_GUID = "pGuid";
        public const string PAR_TITLE = "pSubject";
        public const string PAR_BODY = "pContent";
        public const string PAR_FIRSTDELIVERYDATE = "pDueTime";
        public const string PAR_EXPIRATIONDATE = "pStatusChangedTime";
        public const string PAR_FORMAT = "pStatus";
        public const string PAR_PRIORITY = "pRetryCount";
        public const string PAR_REOCCURRENCE = "pServerId";
        public const string PAR_SENDERADDRESS = "pExceptionLog";
        public const string PAR_SENDERNAME = "pLastStatePath";
        public const string PAR_SOURCE_ID = "pType";
    }
}
