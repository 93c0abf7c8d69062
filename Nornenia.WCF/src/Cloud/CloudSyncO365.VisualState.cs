using System;
using System.Collections.Generic;
using Nornenia.API;

namespace Nornenia.WCF.Cloud
{
    // Used by NorneniaWCF.DocumentRetrieveEx.
    public partial class CloudSyncO365
    {
        /// <summary>
        /// Shows the cloud-sync state in a document description: every O365_ attribute of the group
        /// is set in <paramref name="desc"/> (replacing a value of the same name).
        /// </summary>
        public void EnsureVisualState(List<NameValue> desc)
        {
            if (desc == null)
                return;
            foreach (var pair in _attributes)
            {
                desc.RemoveAll(nv => nv != null && string.Equals(nv.Name, pair.Key, StringComparison.OrdinalIgnoreCase));
                desc.Add(new NameValue(pair.Key, pair.Value));
            }
        }
    }
}
