using System.Runtime.Serialization;

namespace Nornenia.Unify.WCF
{
    /// <summary>One step of a breadcrumb path (GetBreadcrumbPath): the item's WebDAV name and uri; Deleted for a deleted item.</summary>
    [DataContract]
    public class BreadcrumbItem
    {
        [DataMember] public string WebDavName { get; set; }
        [DataMember] public string ItemUri { get; set; }
        [DataMember] public bool Deleted { get; set; }

        public override string ToString()
        {
            return WebDavName + " <" + ItemUri + ">" + (Deleted ? " (deleted)" : "");
        }
    }
}
