using System;
using System.Runtime.Serialization;

namespace Nornenia.Unify.Common
{
    /// <summary>
    /// One entry of the user's own resources (favourites, subscriptions, tasks, locks, reminders, shares,
    /// recent items), as IUnifyWcf.GetMyUserResources returns them.
    /// Key is "Element{id}", "Document{id}" or "Job{id}"; Search holds the search of a
    /// saved-search entry and Count its hit count (for tasks: the days since the task started).
    /// </summary>
    [Serializable]
    [DataContract]
    public partial class MyUserResource
    {
        [DataMember] public string Key { get; set; }
        [DataMember] public long ID { get; set; }
        [DataMember] public string Name { get; set; }
        [DataMember] public string Description { get; set; }
        [DataMember] public MyUserResourceItem ResourceItem { get; set; }
        [DataMember] public MyUserResourceType ResourceType { get; set; }
        [DataMember] public DateTime? Date { get; set; }
        [DataMember] public string ItemUri { get; set; }
        [DataMember] public HierarchySiteType SiteType { get; set; }
        [DataMember] public string Breadcrumb { get; set; }
        [DataMember] public string Search { get; set; }
        [DataMember] public int? Count { get; set; }
        [DataMember] public byte[] Image { get; set; }
    }
}
