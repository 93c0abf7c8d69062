/*
 * Parses the YAML media-type constants once, when the class is initialized, into header values
 * grouped by top-level type.
 */
using Microsoft.Net.Http.Headers;

namespace inPoint.Core.API.Shared
{
    /// <summary>Media types the output formatters add beyond the framework's.</summary>
    public static partial class CustomMediaTypeNames
    {
        public static class Application
        {
            /// <summary>
            /// A malformed constant would make Parse throw during type initialization.
            /// </summary>
            public static readonly MediaTypeHeaderValue Yaml = MediaTypeHeaderValue.Parse(MediaTypeConstants.ApplicationYaml);
        }

        public static class Text
        {
            public static readonly MediaTypeHeaderValue Yaml = MediaTypeHeaderValue.Parse(MediaTypeConstants.TextYaml);
        }
    }
}
