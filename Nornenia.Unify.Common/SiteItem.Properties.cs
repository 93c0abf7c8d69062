using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Nornenia.Unify.Common
{
    public partial class SiteItem
    {
        /// <summary>Id of the site item as shares name their location (HierarchyItemShareInfo.SiteItemLocation): the hierarchy id.</summary>
        public int ItemId
        {
            get { return HierarchyId; }
            set { HierarchyId = value; }
        }

        /// <summary>WCF label of the site (e.g. the mail archive label, see WcfUtil.WCFMAILARCHIVE).</summary>
        [DataMember]
        public string WcfLabel { get; set; }

        /// <summary>Repository of the site: its hierarchy (ItemRow.RepositoryId reads the same from an item's URI).</summary>
        public int RepositoryId
        {
            get { return HierarchyId; }
        }

        /// <summary>Name of the special-folder column set of the site (typeof(SpecialFolder).Name for special sites), null for plain sites.</summary>
        [DataMember]
        public string SpsColName { get; set; }

        /// <summary>The site item's id under its other spelling (SiteItem.ID).</summary>
        public int Id
        {
            get { return ID; }
            set { ID = value; }
        }

        private bool? secure;

        /// <summary>A secured site (its items are counted and listed apart by UnifyWcf); by default the mail box site.</summary>
        [DataMember]
        public bool Secure
        {
            get { return secure ?? SiteType == HierarchySiteType.MailBox; }
            set { secure = value; }
        }

        /// <summary>Key of the site's base path (the URI all its items lie below) in Properties.</summary>
        public const string BasePathProperty = "BasePath";

        private Dictionary<string, string> properties;

        /// <summary>Named properties of the site; BasePath defaults to the site's root URL (UnifyWcf matches items by it).</summary>
        [DataMember]
        public Dictionary<string, string> Properties
        {
            get
            {
                if (properties == null)
                {
                    properties = new Dictionary<string, string>();
                }
                if (!properties.ContainsKey(BasePathProperty) && !string.IsNullOrEmpty(RootUrl))
                {
                    properties[BasePathProperty] = RootUrl;
                }
                return properties;
            }
            set { properties = value; }
        }

        /// <summary>The site's root URI with the module (hierarchy) it belongs to.</summary>
        public RootUriInfo SiteRootUri
        {
            get { return new RootUriInfo(RootUrl, HierarchyId); }
        }

        /// <summary>Root URI of a site: its text and the id of the hierarchy module it addresses.</summary>
        public sealed class RootUriInfo
        {
            public RootUriInfo(string url, int moduleId)
            {
                Url = url;
                ModuleId = moduleId;
            }

            public string Url { get; private set; }

            public int ModuleId { get; private set; }

            public override string ToString()
            {
                return Url;
            }
        }
    }
}
