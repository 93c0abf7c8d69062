/*
 * Holds the list of query entries the query plugin serves.
 */
using System.Collections.Generic;

namespace inPoint.Core.Plugins.Query.Config
{
    public class QueryConfig
    {
        public List<QueryConfigEntry> Queries { get; } = new List<QueryConfigEntry>();
    }
}
