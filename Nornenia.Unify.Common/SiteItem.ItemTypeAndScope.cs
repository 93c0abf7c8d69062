using System.Runtime.Serialization;

namespace Nornenia.Unify.Common
{
    // UnifyWcf.CheckMySite, GetAdministrableItemUris: the kind and
    // role of a site item. Unless set, both follow the site type: personal sites (PersonalSite = the MySite
    // area, Personal = the personal upload area) are personal items, every other site is a site.
    public partial class SiteItem
    {
        private SiteItemType? itemType;
        private SiteItemScope? scope;

        [DataMember]
        public SiteItemType ItemType
        {
            get
            {
                if (itemType.HasValue)
                {
                    return itemType.Value;
                }
                return SiteType == HierarchySiteType.Personal || SiteType == HierarchySiteType.PersonalSite
                    ? SiteItemType.Personal
                    : SiteItemType.Site;
            }
            set { itemType = value; }
        }

        [DataMember]
        public SiteItemScope Scope
        {
            get
            {
                if (scope.HasValue)
                {
                    return scope.Value;
                }
                switch (SiteType)
                {
                    case HierarchySiteType.PersonalSite:
                        return SiteItemScope.MySite;
                    case HierarchySiteType.Personal:
                    case HierarchySiteType.ShareUploadArea:
                        return SiteItemScope.Upload;
                    default:
                        return SiteItemScope.None;
                }
            }
            set { scope = value; }
        }
    }
}
