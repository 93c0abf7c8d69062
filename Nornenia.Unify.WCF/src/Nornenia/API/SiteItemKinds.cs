using Nornenia.Unify.Common;

namespace Nornenia.API
{
    // The values of SiteItem.ItemType under the name UnifyWcf's MySite operations use (Nornenia.API.ItemType.Personal / .Site).
    // Static classes of constants, as NorneniaWCF.ItemType, so that the enum lives once, in Nornenia.API,
    // and is not a second enum 'ItemType' next to Nornenia.Unify.Common.Search.ItemType.
    public static class ItemType
    {
        public const SiteItemType None = SiteItemType.None;
        public const SiteItemType Site = SiteItemType.Site;
        public const SiteItemType Personal = SiteItemType.Personal;
    }

    // The values of SiteItem.Scope under the name UnifyWcf's MySite operations use (Nornenia.API.Scope.MySite / .Upload).
    public static class Scope
    {
        public const SiteItemScope None = SiteItemScope.None;
        public const SiteItemScope MySite = SiteItemScope.MySite;
        public const SiteItemScope Upload = SiteItemScope.Upload;
    }
}
