using System;

namespace HierarchyModule
{
    // Called by UnifyWCF.ElementIsNameUnique (itself obsolete).
    public partial class HierarchyModule
    {
        /// <summary>The name check on an own connection (see the 5-argument overload).</summary>
        [Obsolete("This method was replaced with UnifyWCF.ElementIsNameUnique ! Will be removed after 2020.4!")]
        public inPoint.Common.NameUnique ItemIsNameUnique(string parentUri, string webDavName, int maxLength)
        {
            return ItemIsNameUnique(parentUri, webDavName, maxLength, null, null);
        }
    }
}
