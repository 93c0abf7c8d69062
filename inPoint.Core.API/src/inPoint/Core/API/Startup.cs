using System.Collections.Generic;
using System.Runtime.Serialization;
using cyroRel.Core.API.Swagger;
using inPoint.Core.AdminAPI.Shared;
using inPoint.Core.API.Services.SearchQueryBinder;
using inPoint.Core.API.Shared;
using inPoint.Core.Config;
using inPoint.Core.LegacyWcf;
using inPoint.Core.LegacyWcf.Shared;
using inPoint.Core.Shared;
using inPoint.Registry;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ApplicationModels;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace inPoint.Core.API
{
    /// <summary>
    /// Wires the services, settings sections and request pipeline of the core API host.
    /// Settings sections (inPoint.Core.Config): "General", "Authentication", "Firewall",
    /// "PluginsConfig", "Calendar". With "ApplicationMode" = "Build" (the swagger export,
    /// Program's --s-file) only what the swagger document needs is registered: no module start,
    /// no database.
    /// </summary>
    public class Startup
    {
        public Startup(IConfiguration configuration, IHostingEnvironment environment, ILoggerFactory loggerFactory)
        {
            Configuration = configuration;
            Environment = environment;
            // The module start in ConfigureServices logs through ApplicationLogging.
            ApplicationLogging.LoggerFactory = loggerFactory;
        }

        public IConfiguration Configuration { get; }

        public IHostingEnvironment Environment { get; }

        private bool BuildMode => Configuration["ApplicationMode"] == "Build";

        public void ConfigureServices(IServiceCollection services)
        {
            ILogger logger = ApplicationLogging.CreateLogger<Startup>();
            GeneralConfig generalConfig = Configuration.GetSection("General").Get<GeneralConfig>() ?? new GeneralConfig();

            services.Configure<GeneralConfig>(Configuration.GetSection("General"));
            // AuthenticationConfig's own defaults for the two user names are hidden strings that cannot
            // be read here, so the instance is made without its constructor and filled from the
            // "Authentication" section alone.
            services.AddSingleton<IOptions<AuthenticationConfig>>(Options.Create(LoadAuthenticationConfig(Configuration.GetSection("Authentication"))));
            services.Configure<FirewallConfig>(Configuration.GetSection("Firewall"));
            services.AddHttpContextAccessor();

            // The modules' settings file (General:configFile) is named before anything reads
            // wpcommon.ConfigurationFileManager (the token authentication below reads it first).
            if (!BuildMode)
            {
                services.AddModulesManager(generalConfig.configFile, logger);
            }

            services.AddApiVersioning();
            services.AddMvc(options =>
                {
                    options.Filters.Add(typeof(ApiExceptionFilter));
                    options.Filters.Add(typeof(LogEnricherFilter));
                    options.UseSearchQueryModelBinding();
                    options.ModelMetadataDetailsProviders.Add(new RequiredBindingMetadataProvider());
                })
                .AddCustomMediaTypes();
            // Body parameters carry [FromBody]; the query options bind through their types' own
            // [ModelBinder] (ASP.NET Core 2.1's inference would read them from the body as well).
            services.TryAddEnumerable(ServiceDescriptor.Transient<IApplicationModelProvider, TypeBindingSourceProvider>());

            services.AddApiAuth(logger);
            // Windows authentication comes from HTTP.sys (no IISPATH) or IIS (ASPNETCORE_PORT set by
            // the IIS module); on any other host the policy's "Windows" scheme gets a stand-in.
            if (Configuration["IISPATH"] != null && string.IsNullOrEmpty(System.Environment.GetEnvironmentVariable("ASPNETCORE_PORT")))
            {
                services.AddAuthentication().AddScheme<AuthenticationSchemeOptions, NoWindowsAuthenticationHandler>(
                    Microsoft.AspNetCore.Server.HttpSys.HttpSysDefaults.AuthenticationScheme, null);
            }
            services.AddAdminApiAuth(logger, true);
            services.AddOurSwagger();

            services.AddSingleton<IRegistryUtil, RegistryUtil>();
            services.RegisterLocalServices(Configuration);

            if (!BuildMode)
            {
                services.AddNorneniaServices(true);
                // The legacy WCF services (UnifyWcf, NorneniaWCF) are hosted beside the API only on request.
                if (generalConfig.enableLegacyWcf)
                {
                    services.AddSingleton<WcfServiceLoader>();
                    services.AddSingleton<IWcfServiceLoader>(_ => _.GetRequiredService<WcfServiceLoader>());
                }
            }
        }

        internal static AuthenticationConfig LoadAuthenticationConfig(IConfigurationSection section)
        {
            var config = (AuthenticationConfig)FormatterServices.GetUninitializedObject(typeof(AuthenticationConfig));
            section.Bind(config);
            config.apiKeys = config.apiKeys ?? new List<ApiKeyAuthenticationConfig>();
            config.basic = config.basic ?? new List<BasicAuthenticationConfig>();
            return config;
        }

        public void Configure(IApplicationBuilder app, ILoggerFactory loggerFactory, IApplicationLifetime lifetime)
        {
            ApplicationLogging.LoggerFactory = loggerFactory;
            ILogger logger = loggerFactory.CreateLogger<Startup>();
            GeneralConfig generalConfig = Configuration.GetSection("General").Get<GeneralConfig>() ?? new GeneralConfig();

            app.UseFirewall(Configuration.GetSection("Firewall").Get<FirewallConfig>());
            app.UseMiddleware<PerformanceMiddleware>();
            app.UseStaticRoutes(generalConfig.staticRoutes ?? new List<StaticRouteConfig>(), logger);
            app.UseAuthentication();
            app.UseOurSwagger(string.IsNullOrEmpty(generalConfig.BaseName) ? "/" : generalConfig.BaseName);
            app.UseMvc();

            WcfServiceLoader legacyWcf = app.ApplicationServices.GetService<WcfServiceLoader>();
            if (legacyWcf != null)
            {
                lifetime.ApplicationStarted.Register(legacyWcf.LoadServices);
                lifetime.ApplicationStopping.Register(legacyWcf.StopServices);
            }
        }
    }
}
