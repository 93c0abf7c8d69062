/*
 * The defaults block indexing with robots.txt content that disallows every path for all agents;
 * because nulls are ignored, a JSON null leaves these defaults in place.
 */
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;

namespace inPoint.Web.Common.Config
{
    [ExcludeFromCodeCoverage]
    public class SearchEngineOptimizationConfig
    {
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public bool PreventIndexing { get; set; } = true;

        /// <summary>
        ///     content for robots.txt file
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string RobotsTxtContent { get; set; } = "User-agent: *\nDisallow: /";
    }
}
