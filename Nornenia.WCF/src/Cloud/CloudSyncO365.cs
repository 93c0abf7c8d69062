using System;
using System.Collections.Generic;
using System.Linq;
using Nornenia.API;

namespace Nornenia.WCF.Cloud
{
    /// <summary>
    /// The Office 365 cloud synchronisation values of a document. A client that syncs a document
    /// sends them as description values whose names start with <see cref="AttributePrefix"/>;
    /// NorneniaArchiveWcf.SetNorneniaDocumentToDocument takes them out of the description (they are
    /// not index values) and <see cref="TryCreate"/> makes this object of them. All values empty
    /// means: the document is no longer synced.
    /// </summary>
    public partial class CloudSyncO365
    {
        /// <summary>Name prefix of the cloud sync values in a description.</summary>
        public const string AttributePrefix = "O365_";

        /// <summary>The account the cloud synchronisation service works under.</summary>
        public static string UserName { get; set; } = "CloudSyncO365";

        private readonly Dictionary<string, object> _attributes = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        /// <summary>True when a name is one of the cloud sync values.</summary>
        public static bool IsCloudAttribute(string name)
        {
            return name != null && name.StartsWith(AttributePrefix, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>The sync values among the pairs, or null when there are none.</summary>
        public static CloudSyncO365 TryCreate(IEnumerable<NameValue> values)
        {
            var found = values?.Where(v => v != null && IsCloudAttribute(v.Name)).ToList();
            if (found == null || found.Count == 0)
            {
                return null;
            }
            var result = new CloudSyncO365();
            foreach (var nv in found)
            {
                result._attributes[nv.Name] = nv.Value;
            }
            return result;
        }

        /// <summary>True when at least one sync value is set (not null or empty).</summary>
        public bool IsFilled
        {
            get { return _attributes.Values.Any(v => v != null && !(v is string s && s.Length == 0)); }
        }

        /// <summary>Copies the sync values into the dictionary.</summary>
        public void GetAttributes(Dictionary<string, object> attributes)
        {
            foreach (var pair in _attributes)
            {
                attributes[pair.Key] = pair.Value;
            }
        }

        /// <summary>The sync values.</summary>
        public IReadOnlyDictionary<string, object> Attributes => _attributes;
    }
}
