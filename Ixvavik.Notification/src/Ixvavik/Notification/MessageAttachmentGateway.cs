namespace Ixvavik.Notification
{
    /// <summary>
    /// Parameter names of the attachment insert (DataAccess.CmdAddAttachment, ADD_ATTACHMENT): file
    /// name and file content.
    /// </summary>
    public static partial class MessageAttachmentGateway
    {
        public const string COL_NAME = "pFileName";
        public const string COL_FILE = "pFile2";
    }
}
