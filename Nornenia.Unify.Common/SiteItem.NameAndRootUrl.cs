using System.Runtime.Serialization;

namespace Nornenia.Unify.Common
{
    // A site as NorneniaWCF.AllSiteItems lists it for the client, with its
    // name and the short root URL of its hierarchy.
    public partial class SiteItem
    {
        public SiteItem()
        {
        }

        public SiteItem(string name, string rootUrl, HierarchySiteType siteType, int hierarchyId)
        {
            Name = name;
            RootUrl = rootUrl;
            SiteType = siteType;
            HierarchyId = hierarchyId;
        }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string RootUrl { get; set; }

        /// <summary>The site is its hierarchy: the id of the hierarchy.</summary>
        public int SiteId
        {
            get { return HierarchyId; }
            set { HierarchyId = value; }
        }
    }
}
