using System;
using System.ComponentModel.Composition;
using inPoint.Core.SDK.Plugins;

namespace inPoint.Core.Plugins
{
    /// <summary>
    /// A plug-in export used per call: every read of <see cref="Plugin"/> creates a new instance.
    /// </summary>
    public partial class PluginStatus<TPlugin, TPluginMetadata> : IPluginStatus<TPlugin, TPluginMetadata>
        where TPlugin : class
        where TPluginMetadata : IPluginMetadata
    {
        protected readonly ExportFactory<TPlugin, TPluginMetadata> factory;

        protected PluginStatus(ExportFactory<TPlugin, TPluginMetadata> factory)
        {
            this.factory = factory ?? throw new ArgumentNullException(nameof(factory));
            Enabled = true;
        }

        public static PluginStatus<TPlugin, TPluginMetadata> Create(ExportFactory<TPlugin, TPluginMetadata> factory)
        {
            return new PluginStatus<TPlugin, TPluginMetadata>(factory);
        }

        public TPluginMetadata Metadata => factory.Metadata;

        public virtual TPlugin Plugin => factory.CreateExport().Value;

        public bool Enabled { get; set; }

        /// <summary>
        /// Whether the last instance handed out was initialised.
        /// </summary>
        public bool Initialized { get; set; }
    }
}
