/*
 * Wraps the export factories that MEF composition places in pluginsRaw into status objects,
 * applies the disables from configuration, and exposes the result for lookup by name and for
 * enumeration. InitializeAfterComposing must run after composition to build the status array.
 * Until then the indexer returns null and enumeration yields nothing. Configured disables apply
 * first by metadata name, then by class full name, optionally narrowed by assembly name. Finally,
 * among entries sharing a metadata name, every enabled entry after the first is disabled.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Microsoft.Extensions.Logging;
using inPoint.Core.SDK.Plugins;

namespace inPoint.Core.Plugins
{
    public class PluginCatalogFactory<TPlugin, TPluginMetadata> : IPluginCatalogFactory<TPlugin, TPluginMetadata>, IEnumerable<IPluginStatus<TPlugin, TPluginMetadata>>, System.Collections.IEnumerable
        where TPlugin : class
        where TPluginMetadata : IPluginMetadata
    {
        private readonly ILogger _logger;

        /// <summary>
        /// Recomposition may replace this list, but the status array only reflects it when
        /// InitializeAfterComposing runs again.
        /// </summary>
        [ImportMany(AllowRecomposition = true)]
        protected List<ExportFactory<TPlugin, TPluginMetadata>> pluginsRaw;

        private IPluginStatus<TPlugin, TPluginMetadata>[] plugins;

        public PluginCatalogFactory(ILogger<PluginCatalogFactory<TPlugin, TPluginMetadata>> logger)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public  void InitializeAfterComposing(PluginsConfig pluginsConfig)
        {
            // Each factory gets a singleton or a non-singleton status according to its metadata. A
            // null pluginsRaw leaves cPluginsRaw null, so the plugins field stays null and Plugins
            // falls back to an empty array.
            IPluginStatus<TPlugin, TPluginMetadata>[] cPluginsRaw = pluginsRaw?.Select(p => p.Metadata.Singleton ? 
                (IPluginStatus<TPlugin, TPluginMetadata>)SingletonPluginStatus<TPlugin, TPluginMetadata>.Create(p) : PluginStatus<TPlugin, TPluginMetadata>.Create(p))
                .ToArray();

            // This filter is lazy and is re-evaluated by each disable call, so entries already
            // disabled by an earlier entry are not matched or logged again.
            IEnumerable<IPluginStatus<TPlugin, TPluginMetadata>> cPlugins = cPluginsRaw?.Where(p => p.Enabled);

            if (cPluginsRaw != null)
            {
                if (pluginsConfig != null)
                {
                    // Entries from this call are matched on the metadata name alone; those with an
                    // empty name are skipped.
                    foreach ((string name, string fullname, string assembly) disabledByName in pluginsConfig?.GetDisabledPlugins(true))
                    {
                        if (string.IsNullOrEmpty(disabledByName.name))
                            continue;

                        DisablePluginByName(cPlugins, disabledByName);
                    }

                    foreach ((string name, string fullname, string assembly) disabledByName in pluginsConfig?.GetDisabledPlugins(false))
                    {
                        if (string.IsNullOrEmpty(disabledByName.fullname))
                            continue;

                        // With an assembly given, both the class full name and the assembly's
                        // simple name must match. Without one, the class full name matches in any
                        // assembly.
                        if (!string.IsNullOrEmpty(disabledByName.assembly))
                            DisablePluginByAssemblyAndClassNames(cPlugins, disabledByName);
                        else
                            DisablePluginByClassName(cPlugins, disabledByName);
                    }
                }

                // manage singleton
                foreach (IGrouping<string, IPluginStatus<TPlugin, TPluginMetadata>> grp in cPluginsRaw.GroupBy(p => p.Metadata.Name))
                {
                    // Skip(1) keeps the first entry of each group even if configuration disabled
                    // it. For example, three factories named "Foo" leave the second and third
                    // disabled.
                    IPluginStatus<TPlugin, TPluginMetadata>[] exclusivePlugins = grp.Skip(1).ToArray();

                    if (exclusivePlugins.Any())
                    {
                        foreach (var plugin in exclusivePlugins.Where(p => p.Enabled))
                        {
                            _logger.LogWarning("Plugin '{Name}' has to be singleton, but there are several exportfactories. " +
                                               "Only the first export factory will be used.", plugin.Metadata.Name);
                            plugin.Enabled = false;
                        }
                    }
                }
            }

            this.plugins = cPluginsRaw;
        }

        private IPluginStatus<TPlugin, TPluginMetadata>[] Plugins => plugins ?? Array.Empty<IPluginStatus<TPlugin, TPluginMetadata>>();
        private void DisablePluginByName(IEnumerable<IPluginStatus<TPlugin, TPluginMetadata>> pcCollection, (string name, string fullname, string assembly) dp)
        {
            foreach (IPluginStatus<TPlugin, TPluginMetadata> p in pcCollection.Where(pc => pc.Metadata.Name == dp.name))
            {
                _logger.LogInformation("Invoking plugin {Name}", p.Metadata.Name);
                p.Enabled = false;
            }
        }
        private void DisablePluginByClassName(IEnumerable<IPluginStatus<TPlugin, TPluginMetadata>> pcCollection, (string name, string fullname, string assembly) dp)
        {
            foreach (IPluginStatus<TPlugin, TPluginMetadata> p in pcCollection.Where(pc => pc.Plugin.GetType().FullName == dp.fullname))
            {
                _logger.LogInformation("Invoking plugin {Name}", p.Metadata.Name);
                p.Enabled = false;
            }
        }
        private void DisablePluginByAssemblyAndClassNames(IEnumerable<IPluginStatus<TPlugin, TPluginMetadata>> pcCollection, (string name, string fullname, string assembly) dp)
        {
            // The assembly is compared by simple name only, so version and culture are ignored.
            foreach (var p in pcCollection.Where(pc => pc.Plugin.GetType().FullName == dp.fullname && pc.Plugin.GetType().Assembly.GetName().Name == dp.assembly))
            {
                _logger.LogInformation("Invoking plugin {Name}", p.Metadata.Name);
                p.Enabled = false;
            }
        }
        /// <summary>
        /// Reads the field rather than Plugins, so it returns null before initialization. A null
        /// enabled matches either state, and the first match in array order wins.
        /// </summary>
        public IPluginStatus<TPlugin, TPluginMetadata> this[string name, bool? enabled]
            => plugins?.Where(plugin => plugin?.Metadata?.Name == name).Where(plugin => !enabled.HasValue || plugin?.Enabled == enabled)
                   .FirstOrDefault();

        public IEnumerator<IPluginStatus<TPlugin, TPluginMetadata>> GetEnumerator()
        {
            // The cast selects the array's generic enumerator; the array's own GetEnumerator is
            // the non-generic one used below.
            return ((IEnumerable<IPluginStatus<TPlugin, TPluginMetadata>>)Plugins).GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return Plugins.GetEnumerator();
        }
    }
}
