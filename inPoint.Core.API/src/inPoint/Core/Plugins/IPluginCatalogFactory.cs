/*
 * Declares a catalog of plugins of one type with their metadata, enumerable as status entries and
 * indexed by name and a nullable enabled flag.
 */
using inPoint.Core.SDK.Plugins;
using System.Collections.Generic;

namespace inPoint.Core.Plugins
{
  public interface IPluginCatalogFactory<TPlugin, TPluginMetadata> : IEnumerable<IPluginStatus<TPlugin, TPluginMetadata>>
    where TPlugin : class
    where TPluginMetadata : IPluginMetadata
  {
    void InitializeAfterComposing(PluginsConfig disabledPlugins);

    IPluginStatus<TPlugin, TPluginMetadata> this[string name, bool? enabled] { get; }
  }
}
