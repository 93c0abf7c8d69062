using System;
using System.Runtime.Serialization;

namespace Nornenia.Unify.Common
{
    /// <summary>
    /// One site the client knows of: the hierarchy that holds it and its kind. The ACL module's
    /// ownership check (PermissionManagerDataAccess.IsUserOwnerOfSite) looks the site type
    /// of a URI's hierarchy up in a list of these. Other members go into partial files.
    /// </summary>
    [Serializable]
    [DataContract]
    public partial class SiteItem
    {
        [DataMember]
        public int HierarchyId { get; set; }

        [DataMember]
        public HierarchySiteType SiteType { get; set; }
    }
}
