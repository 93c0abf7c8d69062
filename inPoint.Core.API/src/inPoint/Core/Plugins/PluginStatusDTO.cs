using inPoint.Core.SDK.Plugins;

namespace inPoint.Core.Plugins
{
    /// <summary>
    /// What GET api/v{n}/custom lists for one plug-in: its metadata, state and the link that runs it
    /// (null while disabled).
    /// </summary>
    public partial class PluginStatusDTO<TPlugin, TPluginMetadata>
        where TPlugin : class
        where TPluginMetadata : IPluginMetadata
    {
        public string Name { get; set; }

        public string Description { get; set; }

        public bool Singleton { get; set; }

        public bool Enabled { get; set; }

        public string Href { get; set; }

        public static PluginStatusDTO<TPlugin, TPluginMetadata> Create(IPluginStatus<TPlugin, TPluginMetadata> status, string href)
        {
            IPluginMetadata metadata = status.Metadata;
            return new PluginStatusDTO<TPlugin, TPluginMetadata>
            {
                Name = metadata?.Name,
                Description = metadata?.Description,
                Singleton = metadata?.Singleton ?? false,
                Enabled = status.Enabled,
                Href = href
            };
        }
    }
}
