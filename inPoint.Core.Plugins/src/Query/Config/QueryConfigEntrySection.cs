/*
 * Holds one query's raw configuration strings as bound from settings, plus a Hash that joins them
 * all into one string.
 */
using System.Collections.Generic;
using System.Linq;

namespace inPoint.Core.Plugins.Query.Config
{
    public class QueryConfigEntrySection
    {
        public string QueryType { get; set; }

        public string QueryStatus { get; set; }

        public string ArchiveName { get; set; }

        public string QueryText { get; set; }

        public Dictionary<string, string> QueryParams { get; set; }

        public string Hash
        {
            get
            {
                //  Order each param and compose string
                string paramString = QueryParams == null
                    ? ""
                    : string.Join("/", QueryParams
                        .OrderBy(i => i.Key)
                        .Select(i => $"{{{i.Key}={i.Value}}}"));

                // For QueryType "Select", ArchiveName "A", QueryText "q", a null status and params
                // {b: x, a: y}, this yields {Select::A:q:{a=y}/{b=x}}; sorting the keys keeps the
                // result independent of dictionary order.
                return $"{{{QueryType}:{QueryStatus}:{ArchiveName}:{QueryText}:{paramString}}}";
            }
        }
    }
}
