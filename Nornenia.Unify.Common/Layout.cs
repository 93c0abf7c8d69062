using System;
using System.Runtime.Serialization;

namespace Nornenia.Unify.Common
{
    /// <summary>
    /// A saved client layout (the ip_layout row): for a tenant, hierarchy, site, item URI and
    /// element format; a default, a user's override of the default, or a user's custom layout.
    /// Data holds the client's serialized layout.
    /// </summary>
    [DataContract]
    public partial class Layout
    {
        public Layout()
        {
        }

        public Layout(int id)
        {
            Id = id;
        }

        [DataMember] public int Id { get; set; }
        [DataMember] public int TenantId { get; set; }
        [DataMember] public int HierarchyId { get; set; }
        [DataMember] public int SiteId { get; set; }
        [DataMember] public string ItemUri { get; set; }
        [DataMember] public int FormatId { get; set; }
        [DataMember] public LayoutType Type { get; set; }
        [DataMember] public int UserId { get; set; }
        [DataMember] public DateTime Modified { get; set; }
        [DataMember] public int ModifiedBy { get; set; }
        [DataMember] public string Data { get; set; }
    }
}
