/*
 * Extension method that adds plugin configuration and singleton services to the dependency
 * injection container and returns the same collection so calls can be chained. The PluginsConfig
 * section is bound twice. It is bound for options injection, and it is also read once at
 * registration so the plugin manager factory gets a concrete instance.
 */
using inPoint.Core.API.Shared.DTOConverter;
using inPoint.Core.Plugins;
using inPoint.Core.Shared;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Configuration;
using inPoint.Core.SDK.Plugins;

namespace inPoint.Core
{
    public static class LocalServices
    {
        public static IServiceCollection RegisterLocalServices(this IServiceCollection services, IConfiguration configuration)
        {
            // register other CONFIG
            var pluginsConfigSection = configuration.GetSection(nameof(PluginsConfig));
            services.Configure<PluginsConfig>(pluginsConfigSection);
            // Get yields null when the section is missing, so the default instance keeps
            // PluginManager from receiving null. These values are captured at registration, so
            // later configuration reloads reach options consumers through the binding above but
            // not the plugin manager.
            var pluginsConfig = pluginsConfigSection.Get<PluginsConfig>() ?? new PluginsConfig();

            // add Services
            services.AddSingleton<IPluginManager>(
                (sp) =>
                    new PluginManager(
                        ApplicationLogging.CreateLogger<PluginManager>(),
                        ApplicationLogging.CreateLogger<PluginCatalogFactory<IApiCustomPlugin, IApiCustomPluginMetadata>>(),
                        pluginsConfig));

            // add builders
            services.AddSingleton<HateoasBuilderV1>();
            // These converters are registered by concrete type, so consumers must ask for the
            // class itself; only the format converter resolves through its interface.
            services.AddSingleton<DTOConverter_DocumentV1>();
            services.AddSingleton<DTOConverter_ElementV1>();
            services.AddSingleton<DTOConverter_TemplateV1>();
            services.AddSingleton<IDTOConverter_Format, DTOConverter_Format>();


            return services;
        }
    }
}
