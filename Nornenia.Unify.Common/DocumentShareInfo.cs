using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Nornenia.Unify.Common
{
    /// <summary>
    /// A share of a document: its item, name, creator, until when it holds (<see cref="SharedForever"/> for
    /// ever) and what each user and group may do.
    /// </summary>
    [Serializable]
    [DataContract]
    public partial class DocumentShareInfo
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
        [DataMember] public Dictionary<UnifyUser, DocumentAllowedActions> UserPermissions { get; set; }
        [DataMember] public Dictionary<UnifyGroup, DocumentAllowedActions> GroupPermissions { get; set; }

        /// <summary>True when the share has no end.</summary>
        [IgnoreDataMember]
        public bool IsForever => SharedUntil == SharedForever;

        public override string ToString() => string.Format("DocumentShareInfo {0} ({1}) until {2:o}, users: {3}, groups: {4}",
            SharedName, ItemUri, SharedUntil, UserPermissions == null ? 0 : UserPermissions.Count, GroupPermissions == null ? 0 : GroupPermissions.Count);
    }
}
