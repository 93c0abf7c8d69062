/*
 * Declares the contract that turns one raw query config section into a validated QueryConfigEntry.
 */
using Microsoft.Extensions.Logging;

namespace inPoint.Core.Plugins.Query.Config
{
    public interface IQueryConfigBuilder
    {
        /// <exception cref="System.ArgumentNullException" />
        QueryConfigEntry Build(ILogger logger, string path, string queryId, QueryConfigEntrySection entrySection);
    }
}
