using System;
using System.ComponentModel.Composition;
using inPoint.Core.SDK.Plugins;

namespace inPoint.Core.Plugins
{
    /// <summary>
    /// A plug-in export created once on first use and shared afterwards; <see cref="PluginStatus{TPlugin, TPluginMetadata}.Initialized"/>
    /// stays set after its first initialisation.
    /// </summary>
    public partial class SingletonPluginStatus<TPlugin, TPluginMetadata> : PluginStatus<TPlugin, TPluginMetadata>
        where TPlugin : class
        where TPluginMetadata : IPluginMetadata
    {
        private readonly Lazy<TPlugin> instance;

        private SingletonPluginStatus(ExportFactory<TPlugin, TPluginMetadata> factory) : base(factory)
        {
            instance = new Lazy<TPlugin>(() => factory.CreateExport().Value, true);
        }

        public static new SingletonPluginStatus<TPlugin, TPluginMetadata> Create(ExportFactory<TPlugin, TPluginMetadata> factory)
        {
            return new SingletonPluginStatus<TPlugin, TPluginMetadata>(factory);
        }

        public override TPlugin Plugin => instance.Value;
    }
}
