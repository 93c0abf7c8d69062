using System;
using inPoint.Fulltext.API;
using inPoint.Fulltext.Config;

namespace inPoint.Fulltext
{
    /// <summary>
    /// One entry of the queue table IP_FULLTEXT_QUEUE: what to do (Action, ActionData) with which
    /// item (FT_ITEMURI), its status and retries, and the configured source that handles it.
    /// </summary>
    public partial class QueueItem
    {
        private ItemURI simpleUri;
        private ItemURI absoluteUri;

        public QueueItem(long id, int tenantId, string ftItemUri)
        {
            Id = id;
            TenantId = tenantId;
            FTItemUri = ftItemUri;
            Action = IndexAction.CreateOrUpdate;
        }

        public QueueItem(long id, int tenantId, ItemURI itemUri)
            : this(id, tenantId, (string)itemUri)
        {
            absoluteUri = itemUri;
        }

        public long Id { get; set; }
        public int TenantId { get; set; }
        public string FTItemUri { get; set; }
        public IndexStatus Status { get; set; }
        public IndexAction Action { get; set; }
        public IndexActionData ActionData { get; set; }
        public DateTime RequestDate { get; set; }
        public int Retry { get; set; }
        public string MinDOCID { get; set; }
        public string MaxDOCID { get; set; }
        public DateTime IndexedOn { get; set; }
        public IndexSource Source { get; set; }

        /// <summary>The item URI as queued (with share, paging and document parts).</summary>
        public ItemURI AbsoluteUri
        {
            get { return absoluteUri ?? (absoluteUri = new ItemURI(FTItemUri)); }
        }

        /// <summary>The item URI without paging (what the index stores as itemUri).</summary>
        public ItemURI SimpleUri
        {
            get
            {
                if (simpleUri == null)
                {
                    ItemURI uri = new ItemURI(FTItemUri);
                    uri.RemovePaging();
                    simpleUri = uri;
                }
                return simpleUri;
            }
        }

        /// <summary>The value of the index's itemUri term for this item.</summary>
        public string ItemUriForSearch()
        {
            return IndexerWorker.ItemUriForSearch(SimpleUri, false);
        }

        public override string ToString()
        {
            return $"QueueItem: Id={Id}, TenantId={TenantId}, Action={Action}, Status={Status}, Retry={Retry}, FTItemUri='{FTItemUri}', MinDOCID='{MinDOCID}', MaxDOCID='{MaxDOCID}'";
        }
    }
}
