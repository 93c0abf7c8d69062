/*
 * Describes the look of the page header and sidebar, with nested classes for the top bar, the
 * sidebar and the colours of individual items. The top bar name, image and link and the sidebar
 * background have defaults; every other colour stays null until configured. With Newtonsoft.Json,
 * properties marked NullValueHandling.Ignore are left out of serialised output while they are
 * null, and a JSON null for them is skipped when deserialising, so the current value is kept.
 */
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;

namespace inPoint.Web.Common.Config
{
    [ExcludeFromCodeCoverage]
    public class BrandingConfig
    {
        /// <summary>
        ///     https://v0-3-21.admin-lte.io/docs/3.2/components_main_header.html
        /// </summary>
        public BrandingTopBarConfig Topbar { get; set; } = new BrandingTopBarConfig();

        /// <summary>
        ///     https://v0-3-21.admin-lte.io/docs/3.2/components_main_sidebar.html
        ///     main-sidebar class is not customizable
        /// </summary>
        public BrandingSidebarConfig Sidebar { get; set; } = new BrandingSidebarConfig();

        public class BrandingTopBarConfig
        {
            public string Name { get; set; } = "ExampleVendor";
            public string Image { get; set; } = "/hs_logo.svg";
            public string Url { get; set; } = "http://www.vendor.example";

            [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
            public string Background { get; set; }

            [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
            public string BorderColor { get; set; }

            [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
            public BrandingItemConfig Item { get; set; }

            [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
            public BrandingItemConfig ActiveItem { get; set; }
        }

        public class BrandingSidebarConfig
        {
            /// <summary>
            /// A hex colour by default; unlike the item colours it has no ignore-null attribute, so
            /// a JSON null replaces it and is written back out as null.
            /// </summary>
            public string Background { get; set; } = "#222d32";

            [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
            public BrandingItemConfig Caption { get; set; }

            [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
            public BrandingItemConfig Item { get; set; }

            [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
            public BrandingItemConfig ActiveItem { get; set; }
        }

        /// <summary>
        /// Shared by the top bar and sidebar entries, so one set of three colour fields covers
        /// caption, normal and active items.
        /// </summary>
        public class BrandingItemConfig
        {
            [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
            public string Background { get; set; }

            [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
            public string Color { get; set; }

            [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
            public string BorderColor { get; set; }
        }
    }
}
