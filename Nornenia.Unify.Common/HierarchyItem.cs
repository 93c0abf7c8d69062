using System;
using System.Runtime.Serialization;

namespace Nornenia.Unify.Common
{
    /// <summary>
    /// What elements (folders) and documents of the hierarchy have in common: name, WebDAV name, item
    /// URI, creator, last modifier, deleted flag (UnifyWcf reads WebDavName of a
    /// document as HierarchyItem; the web API reads CreatorId). Base of <see cref="HierarchyElement"/>
    /// and <see cref="HierarchyDocument"/>; the members moved here from those two classes.
    /// </summary>
    [Serializable]
    [DataContract]
    [KnownType(typeof(HierarchyElement))]
    [KnownType(typeof(HierarchyDocument))]
    public abstract partial class HierarchyItem
    {
        [DataMember] public string Name { get; set; }
        [DataMember] public string WebDavName { get; set; }
        [DataMember] public string ItemUri { get; set; }
        [DataMember] public int CreatorId { get; set; }
        [DataMember] public string CreatorName { get; set; }
        [DataMember] public DateTime CreationDate { get; set; }
        [DataMember] public int ModifiedId { get; set; }
        [DataMember] public string ModifiedName { get; set; }
        [DataMember] public bool Deleted { get; set; }
    }
}
