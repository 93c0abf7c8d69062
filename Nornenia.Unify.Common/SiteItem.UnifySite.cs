using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Nornenia.Unify.Common
{
    // A site as the Unify service lists it. A site item stands for the
    // root of its hierarchy: its item uri is the short root url, its WebDAV name is the site's name.
    public partial class SiteItem
    {
        private bool m_isActive = true;
        private List<string> m_siteKeyList;

        /// <summary>The id of the item within its hierarchy; a site root is item 0.</summary>
        [DataMember]
        public int ID { get; set; }

        /// <summary>False for a site that is switched off; sites are active unless set otherwise.</summary>
        [DataMember]
        public bool IsActive
        {
            get { return m_isActive; }
            set { m_isActive = value; }
        }

        /// <summary>The item uri of the site's root (its short root url).</summary>
        public string ItemUri
        {
            get { return RootUrl; }
            set { RootUrl = value; }
        }

        /// <summary>The name under which the site appears in WebDAV paths and breadcrumbs (its name).</summary>
        public string WebDavName
        {
            get { return Name; }
            set { Name = value; }
        }

        /// <summary>The item uri that items of the site start with (the root url).</summary>
        public string ItemUriPrefix => RootUrl;

        /// <summary>The pack keys of the site (folders below one of them belong to the site's pack); empty unless set.</summary>
        [DataMember]
        public List<string> SiteKeyList
        {
            get { return m_siteKeyList ?? (m_siteKeyList = new List<string>()); }
            set { m_siteKeyList = value; }
        }
    }
}
