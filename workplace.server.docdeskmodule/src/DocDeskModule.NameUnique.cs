using System;
using inPoint.Common;

namespace workplace.server.docdeskmodule
{
    // The obsolete overload that the Unify service's DocumentIsNameUnique still calls.
    public partial class DocDeskModule
    {
        /// <summary>The name check on an own connection (see the 5-argument overload).</summary>
        [Obsolete("This method was replaced! Will be removed after 2020.4!", true)]
        public NameUnique DocumentIsNameUnique(string textUri, string webDavName, int maxLength)
        {
            return DocumentIsNameUnique(textUri, webDavName, maxLength, null, null);
        }
    }
}
