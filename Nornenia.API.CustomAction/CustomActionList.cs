using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Nornenia.API
{
    /// <summary>
    /// A list of custom actions, as loaded for a page, pagelets, tenant or user.
    /// </summary>
    [Serializable]
    [CollectionDataContract]
    public partial class CustomActionList : List<CustomAction>
    {
        public CustomActionList()
        {
        }

        public CustomActionList(IEnumerable<CustomAction> actions)
            : base(actions)
        {
        }

        /// <summary>
        /// The first action with this html id, page, pagelet and tenant, or null.
        /// </summary>
        public CustomAction GetCustomActionByNameAndPageAndDep(string htmlId, CustomActionPage page, string pagelet, int tenantId)
        {
            return Find(a => a != null && a.Matches(htmlId, page, pagelet, tenantId));
        }

        /// <summary>
        /// The first action with this html id, page, pagelet and tenant, or null
        /// (same match as <see cref="GetCustomActionByNameAndPageAndDep"/>).
        /// </summary>
        public CustomAction GetCustomActionByHtmlIdPagePageletDep(string htmlId, CustomActionPage page, string pagelet, int tenantId)
        {
            return GetCustomActionByNameAndPageAndDep(htmlId, page, pagelet, tenantId);
        }
    }
}
