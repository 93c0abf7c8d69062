/*
 * Holds a contact email, text and URL. With Newtonsoft.Json each is left out of output while null,
 * and a JSON null leaves it unchanged.
 */
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;

namespace inPoint.Web.Common.Config
{
    [ExcludeFromCodeCoverage]
    public class LocalContactConfig
    {
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Email { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Text { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Url { get; set; }
    }
}
