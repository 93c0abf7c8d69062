using System;
using Nornenia.Audit;

namespace Nornenia.Archive.Audit
{
    public static partial class NorneniaArchiveConnection
    {
        /// <summary>Audit source number of entries made for archived documents.</summary>
        public const int ArchiveAuditSource = 2;

        /// <summary>
        /// An audit entry for an archive event, to be written with INorneniaArchive.WriteLogEntry. The
        /// content is stored as text (null stays null).
        /// </summary>
        public static AuditLogEntry CreateLogEntry(string userId, ArchiveAuditEvents auditEvent, string objectId, string description, object content)
        {
            return new AuditLogEntry
            {
                UserId = userId,
                Source = ArchiveAuditSource,
                Action = auditEvent.ToString(),
                ObjectId = objectId,
                Description = description,
                Content = content == null ? null : Convert.ToString(content, System.Globalization.CultureInfo.InvariantCulture),
            };
        }
    }
}
