using System;
using System.IO;
using static Localization.ControlString;

namespace Ixvavik.Notification
{
    /// <summary>
    /// attachment to message
    /// </summary>
    [Serializable]
    public class Attachment
    {
        private string attachmentTempFileName;
        /// <summary>
        /// Attachment constructor
        /// </summary>
        public Attachment()
        {
        }
        /// <summary>
        /// Attachment constructor
        /// </summary>
        /// <param name="id">id</param>
        /// <param name="attachmentName">attachmentName</param>
        /// <param name="attachmentContent">attachmentContent</param>
        public Attachment(long id, string attachmentName, byte[] attachmentContent) : this()
        {
            this.Id = id;
            this.AttachmentName = attachmentName;
            this.AttachmentContent = attachmentContent;
        }
        /// <summary>
        /// attachment name
        /// </summary>
        public string AttachmentName { get; set; }
        /// <summary>
        /// attachment content
        /// </summary>
        public byte[] AttachmentContent { get; set; }
        /// <summary>
        /// Id in base table
        /// </summary>
        public long Id { get; set; }
        /// <summary>
        /// Name of temp attachment file if download was executed
        /// </summary>
        public string AttachmentTempFileName
        {
            get
            {
                // Reading this before DownloadAttachment has succeeded throws instead of returning
                // null or empty.
                if (string.IsNullOrEmpty(attachmentTempFileName))
                    throw new ApplicationException(_AttachmentTempFileNameNotSetException);
                return this.attachmentTempFileName;
            }
        }
        /// <summary>
        /// download attachment as file
        /// </summary>
        /// <returns>Name of temporary file</returns>
        public string DownloadAttachment()
        {
            // Path.GetFileName drops any directory part of AttachmentName, so the file always
            // lands directly in the notification temp folder. Two attachments with the same name
            // share one temp file, and the later download replaces the earlier one.
            string tempFileName = Path.Combine(NotificationConfigurationManager.NotificationTempDir, Path.GetFileName(this.AttachmentName));
            // An existing file with this name is removed first, so a file left by an earlier run
            // is not reused.
            if (File.Exists(tempFileName))
                File.Delete(tempFileName);
            using (FileStream fileStream = File.Create(tempFileName))
            {
                // AttachmentContent must not be null here; an empty array gives an empty file.
                fileStream.Write(AttachmentContent, 0, AttachmentContent.Length);
            }
            // The name is recorded only after the content is fully written and the stream is
            // closed, so AttachmentTempFileName never points at a half-written file.
            attachmentTempFileName = tempFileName;
            return this.attachmentTempFileName;
        }
    }
}
