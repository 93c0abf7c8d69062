using System;
using System.Runtime.Serialization;

namespace Nornenia.Unify.Common
{
    /// <summary>
    /// What every share of a hierarchy item has: its item, name, creator, until when it holds
    /// (<see cref="SharedForever"/> for ever). <see cref="ElementShareInfo"/> and
    /// <see cref="DocumentShareInfo"/> add the permissions of the users and groups.
    /// </summary>
    [Serializable]
    [DataContract]
    [KnownType(typeof(ElementShareInfo))]
    [KnownType(typeof(DocumentShareInfo))]
    public abstract partial class HierarchyItemShareInfo
    {
        /// <summary>The "shared until" of a share without end.</summary>
        public static readonly DateTime SharedForever = DateTime.MaxValue;

        [DataMember] public int ItemID { get; set; }
        [DataMember] public string ItemUri { get; set; }
        [DataMember] public string SharedName { get; set; }
        [DataMember] public DateTime SharedUntil { get; set; }
        [DataMember] public int CreatorId { get; set; }
        [DataMember] public DateTime CreatedOn { get; set; }
        [DataMember] public string Breadcrumb { get; set; }
        /// <summary>Item id of the site item (shares site) the share is listed in.</summary>
        [DataMember] public int SiteItemLocation { get; set; }

        /// <summary>True when the share has no end.</summary>
        [IgnoreDataMember]
        public bool IsForever => SharedUntil == SharedForever;
    }
}
