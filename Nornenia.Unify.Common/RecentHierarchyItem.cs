using System;
using System.Runtime.Serialization;

namespace Nornenia.Unify.Common
{
    /// <summary>A recent (favorite-link) folder of the user (IUnifyWcf.GetRecentFoldersWithLinks).</summary>
    [DataContract]
    public partial class RecentHierarchyItem
    {
        /// <summary>Name of the link.</summary>
        [DataMember] public string Name { get; set; }
        /// <summary>Path of the folder as shown to the user.</summary>
        [DataMember] public string Breadcrumb { get; set; }
        /// <summary>When the link was created.</summary>
        [DataMember] public DateTime CreatedOn { get; set; }
        /// <summary>URI of the folder (or the stored link URL).</summary>
        [DataMember] public string ItemUri { get; set; }
    }
}
