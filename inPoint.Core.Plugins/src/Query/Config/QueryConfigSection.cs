/*
 * Binds the plugin's configuration root: Path names its key, and Queries maps each query id to its
 * raw section.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace inPoint.Core.Plugins.Query.Config
{
    [ExcludeFromCodeCoverage]
    public class QueryConfigSection
    {
        public const string Path = "QueryPlugin";

        public const string CurrentVersion = "1";

        public string Version { get; set; }

        public Dictionary<string, QueryConfigEntrySection> Queries { get; set; }
    }
}
