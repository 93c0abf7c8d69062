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

        /// <summary>The linked item (same as <see cref="SourceItemUri"/>).</summary>
        public string Source
        {
            get { return SourceItemUri; }
            set { SourceItemUri = value; }
        }

        /// <summary>The item that shows the link (same as <see cref="TargetItemUri"/>).</summary>
        public string Target
        {
            get { return TargetItemUri; }
            set { TargetItemUri = value; }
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
