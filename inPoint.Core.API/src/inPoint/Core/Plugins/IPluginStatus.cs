/*
 * Pairs a plugin instance with its metadata and a settable enabled flag.
 */
using inPoint.Core.SDK.Plugins;

namespace inPoint.Core.Plugins
{
  public interface IPluginStatus<TPlugin, TPluginMetadata>
    where TPlugin : class
    where TPluginMetadata : IPluginMetadata
  {
    TPluginMetadata Metadata { get; }

    TPlugin Plugin { get; }

    bool Enabled { get; set; }
  }
}
