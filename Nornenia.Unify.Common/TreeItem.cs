using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Nornenia.Unify.Common
{
    /// <summary>
    /// A light node of the hierarchy tree (folder, site, favourite) as the tree views get it.
    /// </summary>
    [Serializable]
    [DataContract]
    public partial class TreeItem
    {
        [DataMember] public int ID { get; set; }
        [DataMember] public int SiteId { get; set; }
        [DataMember] public string Name { get; set; }
        [DataMember] public string Label { get; set; }
        [DataMember] public string WebDavName { get; set; }
        [DataMember] public string ItemURI { get; set; }
        /// <summary>Item uri to open instead of this one (links, favourites); null for the item itself.</summary>
        [DataMember] public string OpensWithItemUri { get; set; }
        [DataMember] public ElementType ElementType { get; set; }
        [DataMember] public string ItemType { get; set; }
        [DataMember] public bool Deleted { get; set; }
        [DataMember] public int NumberOfChildren { get; set; }
        [DataMember] public ItemStatuses ItemStatus { get; set; }
        [DataMember] public List<string> CustomStatus { get; set; }

        /// <summary>Old single statuses, derived from <see cref="ItemStatus"/> for older clients.</summary>
        [Obsolete]
        [DataMember] public HashSet<HierarchyItemStatus> Status { get; set; }

        public override string ToString()
        {
            return string.Format("TreeItem ID: {0}, SiteId: {1}, Type: {2}, WebDavName: {3}, ItemURI: {4}", ID, SiteId, ElementType, WebDavName, ItemURI);
        }
    }
}
