/*
 * The base share data plus two rights maps, one per user and one per group, for a shared document.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Nornenia.Unify.Common
{
    /// <summary>A share of a document with what each user and group may do.</summary>
    [Serializable]
    [DataContract]
    public partial class DocumentShareInfo : HierarchyItemShareInfo
    {
        [DataMember] public Dictionary<UnifyUser, DocumentAllowedActions> UserPermissions { get; set; }
        [DataMember] public Dictionary<UnifyGroup, DocumentAllowedActions> GroupPermissions { get; set; }

        /// <summary>
        /// A null map counts as zero entries, so a share without permissions still formats.
        /// SharedUntil uses the round-trip "o" specifier.
        /// </summary>
        public override string ToString() => string.Format("DocumentShareInfo {0} ({1}) until {2:o}, users: {3}, groups: {4}",
            SharedName, ItemUri, SharedUntil, UserPermissions == null ? 0 : UserPermissions.Count, GroupPermissions == null ? 0 : GroupPermissions.Count);
    }
}
