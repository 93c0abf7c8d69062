using System;
using System.Runtime.Serialization;

namespace Nornenia.Unify.Common
{
    /// <summary>
    /// A stored link (shortcut) between two items: the source item (the linked document) is shown in
    /// the target item (the folder that holds the shortcut). Uris are kept in their short text form.
    /// </summary>
    [Serializable]
    [DataContract]
    public partial class ItemLink
    {
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public int TenantId { get; set; }

        [DataMember]
        public string SourceItemUri { get; set; }

        [DataMember]
        public string SourceEid { get; set; }

        [DataMember]
        public string TargetItemUri { get; set; }

        [DataMember]
        public string TargetEid { get; set; }

        [DataMember]
        public ItemLinkType LinkType { get; set; }

        [DataMember]
        public int CreatedBy { get; set; }

        [DataMember]
        public DateTime Created { get; set; }

        [DataMember]
        public string Description { get; set; }

        /// <summary>
        /// The linked item: its item uri with the document EID (<see cref="ItemLinkEnd.ShortUrl"/>); reads as that text
        /// (UnifyWcf uses link.Source.ShortUrl, the web API the text). Setting it sets <see cref="SourceItemUri"/> and
        /// <see cref="SourceEid"/>.
        /// </summary>
        public ItemLinkEnd Source
        {
            get { return new ItemLinkEnd(SourceItemUri, SourceEid); }
            set
            {
                SourceItemUri = value?.ItemUri;
                SourceEid = value?.Eid;
            }
        }

        /// <summary>
        /// The item that shows the link: reads as the text of <see cref="TargetItemUri"/> (as before), with the kind of
        /// the target item (a document when the link carries a <see cref="TargetEid"/>, a folder otherwise;
        /// UnifyWcf reads link.Target.ItemType). Setting it sets <see cref="TargetItemUri"/>.
        /// </summary>
        public ItemLinkEnd Target
        {
            get
            {
                return new ItemLinkEnd(TargetItemUri, null)
                {
                    ItemType = string.IsNullOrEmpty(TargetEid) ? Search.ItemType.Folder : Search.ItemType.Document
                };
            }
            set { TargetItemUri = value?.ItemUri; }
        }

        /// <summary>The item uri of the shortcut itself (target folder plus link entry), when known.</summary>
        [DataMember]
        public string LinkItemUri { get; set; }

        public override string ToString()
        {
            return $"ItemLink Id={Id}, Type={LinkType}, Source={SourceItemUri} ({SourceEid}), Target={TargetItemUri} ({TargetEid})";
        }
    }
}
