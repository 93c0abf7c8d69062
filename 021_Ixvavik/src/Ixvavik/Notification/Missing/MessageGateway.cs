namespace Ixvavik.Notification
{
    /// <summary>
    /// Parameter names of the message insert (DataAccess.CmdCreateMessage, INSERT_MESSAGE) and of the
    /// message id that CmdCreateDelivery and CmdAddAttachment take. Where CmdCreateMessage declares a
    /// parameter of that meaning its name is used (pGuid, pSubject, pContent, pDueTime, pId); the
    /// others name values that INSERT_MESSAGE as declared in DataAccess does not take.
    /// </summary>
    public static partial class MessageGateway
    {
        public const string PAR_ID = "pId";
        public const string PAR_GUID = "pGuid";
        public const string PAR_TITLE = "pSubject";
        public const string PAR_BODY = "pContent";
        public const string PAR_FIRSTDELIVERYDATE = "pDueTime";
        public const string PAR_EXPIRATIONDATE = "pExpirationDate";
        public const string PAR_FORMAT = "pFormat";
        public const string PAR_PRIORITY = "pPriority";
        public const string PAR_REOCCURRENCE = "pReoccurrence";
        public const string PAR_SENDERADDRESS = "pSenderAddress";
        public const string PAR_SENDERNAME = "pSenderName";
        public const string PAR_SOURCE_ID = "pSourceId";
    }
}
