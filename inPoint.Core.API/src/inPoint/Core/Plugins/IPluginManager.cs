/*
 * Exposes the catalog of custom API plugins with their metadata.
 */
using inPoint.Core.SDK.Plugins;

namespace inPoint.Core.Plugins
{
  public interface IPluginManager
  {
    IPluginCatalogFactory<IApiCustomPlugin, IApiCustomPluginMetadata> CustomPlugins { get; }
  }
}
