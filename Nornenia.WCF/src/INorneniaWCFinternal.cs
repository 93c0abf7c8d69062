/*
 * Part of an interface giving get-only access to the current user and the site items list.
 */
using System.Collections.Generic;
using Nornenia.API;
using Nornenia.Unify.Common;

namespace Nornenia.WCF {
    public partial interface INorneniaWCFinternal {
        NorneniaUser CurrentNorneniaUser { get; }
        List<SiteItem> SiteItems { get; }
    }
}
