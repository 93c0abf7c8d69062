using System;

namespace Nornenia.Audit
{
    /// <summary>
    /// One audit record: who did what to which object (see Ixvavik.Auditing.DBAuditModule).
    /// </summary>
    [Serializable]
    public partial class AuditLogEntry
    {
        public AuditLogEntry()
        {
            Timestamp = DateTime.UtcNow;
        }

        /// <summary>When the entry was created (UTC).</summary>
        public DateTime Timestamp { get; set; }

        public string UserId { get; set; }

        /// <summary>Number of the audit source (login, document, workflow ...).</summary>
        public int Source { get; set; }

        public string Action { get; set; }

        public string ObjectId { get; set; }

        public string Description { get; set; }

        /// <summary>Further content; null when there is none.</summary>
        public string Content { get; set; }

        public override string ToString()
        {
            return string.Format("{0:yyyy-MM-dd HH:mm:ss} user={1} source={2} action={3} object={4} description={5} content={6}",
                Timestamp, UserId, Source, Action, ObjectId, Description, Content);
        }
    }
}
