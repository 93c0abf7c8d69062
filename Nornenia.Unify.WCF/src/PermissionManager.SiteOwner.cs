using System.Collections.Generic;
using Nornenia.API;
using Nornenia.Unify.Common;

namespace Nornenia.Unify.WCF
{
    public partial class PermissionManager
    {
        /// <summary>
        /// True when the user owns the site that the uri's first level addresses, checked against the sites of
        /// the user's tenant (UnifyWcf.IsSiteAdmin).
        /// </summary>
        public bool IsSiteOwner(NorneniaUser user, ItemURI uri)
        {
            List<SiteItem> siteItems;
            if (!Nornenia.WCF.NorneniaWCF.AllSiteItems.TryGetValue(user.TenantId, out siteItems) || siteItems == null)
                siteItems = new List<SiteItem>();
            return IsSiteOwner(user, uri, siteItems);
        }
    }
}
