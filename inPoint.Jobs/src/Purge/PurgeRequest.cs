/*
 * Holds a purge request and copies it into the shared Common.Purge.PurgeRequest type. It also
 * tracks per-item purge state. PurgeItemSimple pairs a numeric id with an item URI kept both as
 * text and as an ItemURI. It records a status and two delete flags, and gathers audit text in a
 * StringBuilder that AuditLog exposes.
 */
using Nornenia.API;
using System;
using System.Text;

namespace inPoint.Jobs.Purge
{
    public class PurgeRequest
    {
        public string Pid { get; set; }
        public int Id { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public int CreatorId { get; set; }

        public DateTime CreationDate { get; set; }

        public string WorkOrder { get; set; }

        public string AuditLocation { get; set; }

        public bool IsRecursive { get; set; }

        public DateTime StartDate { get; set; }

        public DateTime FinishedDate { get; set; }

        public int Priority { get; set; }

        public Common.Purge.PurgeStatus Status { get; set; }

        public string Machine { get; set; }

        /// <summary>
        /// Builds a new object field by field. Pid becomes RequestId, and the integer Id is not
        /// carried over.
        /// </summary>
        public Common.Purge.PurgeRequest CopyToCommon()
        {
            var purgeReqRes = new Common.Purge.PurgeRequest()
            {
                RequestId = this.Pid,
                Name = this.Name,
                Description = this.Description,
                CreatorId = this.CreatorId,
                CreationDate = this.CreationDate,
                WorkOrder = this.WorkOrder,
                AuditLocation = this.AuditLocation,
                IsRecursive = this.IsRecursive,
                StartDate = this.StartDate,
                FinishedDate = this.FinishedDate,
                Priority = this.Priority,
                Status = this.Status,
                Machine = this.Machine
            };
            return purgeReqRes;
        }
    }

    public class PurgeItemSimple
    {
        /// <summary>
        /// ItemURI is built once from the same string as TextUri, so the two match. The builder has
        /// no setter, so it lives as long as the item.
        /// </summary>
        public PurgeItemSimple(long id, string itemUri)
        {
            Id = id;
            TextUri = itemUri;
            Itemuri = new ItemURI(itemUri);
            AuditBuilder = new StringBuilder();
        }

        public long Id { get; }
        public string TextUri { get; }
        public ItemURI Itemuri { get; }
        public Common.Purge.PurgeItemStatus Status { get; set; }
        public bool DelDb { get; set; }
        public bool DelFt { get; set; }
        public StringBuilder AuditBuilder { get; }

        public string AuditLog
        {
            get
            {
                // When nothing was appended this gives null rather than "", so an empty log reads
                // as absent.
                return AuditBuilder != null && AuditBuilder.Length > 0 ? AuditBuilder.ToString() : null;
            }
        }

        public string ErrorLog { get; set; }

        public DateTime? RetentionDate { get; set; }
    }
}
