/*
 * Builds a MEF catalogue from the plug-in folder's DLLs, composes it into one catalogue factory
 * and then lets that factory apply the settings. Everything happens in the constructor, in a fixed
 * order: resolve the folder, build the catalogue, compose, initialise, then log each plug-in's
 * state.
 */
using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using inPoint.Core.SDK.Plugins;
using Microsoft.Extensions.Logging;

namespace inPoint.Core.Plugins
{
    /// <summary>
    /// Loads the custom API plug-ins (MEF exports of IApiCustomPlugin, e.g. inPoint.Core.Plugins' "query" and
    /// "secureParams") from the assemblies in the folder that <see cref="PluginsConfig"/> names and
    /// applies its disabled list. A missing folder gives an empty catalogue.
    /// </summary>
    public partial class PluginManager : IPluginManager
    {
        private readonly ILogger<PluginManager> _logger;
        private readonly PluginCatalogFactory<IApiCustomPlugin, IApiCustomPluginMetadata> _customPlugins;
        /// <summary>
        /// Held in a field so the container outlives the constructor while the composed catalogue
        /// is in use.
        /// </summary>
        private readonly CompositionContainer _container;

        public PluginManager(ILogger<PluginManager> logger,
                             ILogger<PluginCatalogFactory<IApiCustomPlugin, IApiCustomPluginMetadata>> catalogLogger,
                             PluginsConfig pluginsConfig)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            // A null config falls back to the defaults, so the folder becomes "plugins" beside the
            // program.
            pluginsConfig = pluginsConfig ?? new PluginsConfig();
            _customPlugins = new PluginCatalogFactory<IApiCustomPlugin, IApiCustomPluginMetadata>(catalogLogger);

            string folder = pluginsConfig.GetFullPath();
            var catalog = new AggregateCatalog();
            if (Directory.Exists(folder))
            {
                _logger.LogInformation("Loading plugins from {Folder}", folder);
                catalog.Catalogs.Add(new DirectoryCatalog(folder, "*.dll"));
            }
            else
            {
                _logger.LogWarning("Plugin folder {Folder} not found, no custom plugins loaded", folder);
            }

            // DisableSilentRejection makes MEF throw on parts whose imports cannot be satisfied,
            // instead of dropping them without notice.
            _container = new CompositionContainer(catalog, CompositionOptions.DisableSilentRejection);
            _container.ComposeParts(_customPlugins);
            // Must follow ComposeParts, since the factory's imports are only filled once
            // composition has run.
            _customPlugins.InitializeAfterComposing(pluginsConfig);

            // Logged after initialisation, so Enabled already reflects the settings.
            foreach (var plugin in _customPlugins)
                _logger.LogInformation("Plugin {Name} loaded, enabled: {Enabled}", plugin.Metadata.Name, plugin.Enabled);
        }

        public IPluginCatalogFactory<IApiCustomPlugin, IApiCustomPluginMetadata> CustomPlugins => _customPlugins;
    }
}
