/*
 * Sets up OpenAPI document generation and the Swagger UI for the versioned API. AddOurSwagger runs
 * at service registration: it creates one document per API version group plus an "All" document,
 * decides which actions go into each, declares the security schemes, loads XML comments and
 * attaches operation and document filters. UseOurSwagger runs when the pipeline is built: it
 * serves the documents, rewrites their server URL on each request, and lists them in the UI. The
 * document names registered in AddOurSwagger must match the names in the UI endpoint paths, or
 * those UI entries will point at missing documents.
 */
using inPoint.Core.API.Swagger;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Mvc.ApiExplorer;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.PlatformAbstractions;
using Microsoft.OpenApi.Models;
using Swashbuckle.AspNetCore.Swagger;
using Swashbuckle.AspNetCore.SwaggerGen;
using Swashbuckle.AspNetCore.SwaggerUI;
using Microsoft.AspNetCore.Http;
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using System.Net.Http;
using System.Net;
using System.Net.Http.Headers;
using inPoint.Core.Shared;

namespace cyroRel.Core.API.Swagger
{
    public static class SwaggerServiceExtension
    {
        public static void AddOurSwagger(this IServiceCollection services)
        {
            services.AddSwaggerGen(c =>
            {
                // IApiVersionDescriptionProvider must already be registered when these options are
                // built, because GetRequiredService throws if it is not found.
                var provider = services.BuildServiceProvider().GetRequiredService<IApiVersionDescriptionProvider>();

                #region Api Versioning

                foreach (var description in provider.ApiVersionDescriptions)
                {
                    // The group name becomes the document name that UseOurSwagger puts in the
                    // endpoint path; for example, group "v1" is served at swagger/v1/swagger.json.
                    // Deprecated versions get a description that marks them as deprecated.
                    c.SwaggerDoc(description.GroupName, new OpenApiInfo
                    {
                        Version = description.ApiVersion.ToString(),
                        Title = description.ApiVersion.MajorVersion == 1 ? $"API v{description.ApiVersion}" : $"API v{description.ApiVersion}",
                        Description = description.IsDeprecated ? "Core API Swagger v2 (SWAGGER IS DEPRECATED)" : "Core API Swagger v2",
                        TermsOfService = new Uri("https://en.wikipedia.org/wiki/MIT_License"),
                        Contact = new OpenApiContact { Name = "Vendor Support", Email = "support@vendor.example", Url = new Uri("https://en.wikipedia.org/wiki/MIT_License") },
                        License = new OpenApiLicense { Name = "Use Vendor under LICX", Url = new Uri("https://en.wikipedia.org/wiki/MIT_License") }
                    });
                }

                #endregion

                #region Doc Grouping

                // The name "All" is also hard-coded in the inclusion predicate below and in the
                // non-production UI endpoint, so all three must change together.
                c.SwaggerDoc("All", new OpenApiInfo
                {
                    Version = "1",
                    Title = "CoreApi",
                    Description = "ALL VERSIONS v1",
                    TermsOfService = new Uri("https://en.wikipedia.org/wiki/MIT_License")
                });

                // A document includes an action only when this returns true. "All" takes actions
                // whose declaring type's assembly-qualified name starts with "inPoint.Core" (the
                // controllers' namespace; "cyroRel.Core" is its other name). Every
                // other document takes those starting with "nornenia". The match is case-sensitive and
                // does not look at the version. Actions whose method cannot be resolved are never
                // included.
                c.DocInclusionPredicate((docName, apiDesc) =>
                {
                    if (!apiDesc.TryGetMethodInfo(out var methodInfo)) return false;

                    if (docName == "All")
                    {
                        if (methodInfo.DeclaringType.AssemblyQualifiedName.StartsWith("inPoint.Core"))
                            return true;
                    }

                    if (docName != "All")
                    {
                        if (methodInfo.DeclaringType.AssemblyQualifiedName.StartsWith("nornenia"))
                            return true;
                    }

                    return false;
                });
                #endregion

                #region XML Additional Comments
                // Enums are shown by name rather than by number, and actions and properties marked
                // obsolete are left out of every document.
                c.DescribeAllEnumsAsStrings();
                c.IgnoreObsoleteActions();
                c.IgnoreObsoleteProperties();

                string auth = wpcommon.ConfigurationFileManager.IdentityAuthority;

                if (string.IsNullOrEmpty(auth))
                {
                    auth = "http://localhost:5000";
                }

                // Describes an OAuth2 authorization-code flow with the single scope "CoreApi". Its
                // discovery, authorize and token URLs are all built from the authority chosen
                // above.
                c.AddSecurityDefinition("Bearer", 

                    new OpenApiSecurityScheme
                    {
                        Type = SecuritySchemeType.OAuth2,
                        OpenIdConnectUrl = new Uri(auth + "/.well-known/openid-configuration"),
                        Flows = new OpenApiOAuthFlows()
                        {
                            AuthorizationCode = new OpenApiOAuthFlow()
                            {
                                AuthorizationUrl = new Uri(auth + "/connect/authorize"),
                                TokenUrl = new Uri(auth + "/connect/token"),
                                Scopes = new Dictionary<string, string> { { "CoreApi", "Access the Core API" } }
                            }
                        }
                    });

                // This definition is named "oauth2" but is an HTTP bearer scheme, where a token is
                // pasted by hand.
                c.AddSecurityDefinition("oauth2", new OpenApiSecurityScheme
                    {
                        Type = SecuritySchemeType.Http,
                        Scheme = "bearer",
                        Description = "Requires OAuth2 Bearer access token in the 'Value' field.\nPrefix the field with the word Bearer before your actual token (e.g. Bearer <tokenValue>)"
                    });

                // The API key goes in a query parameter named "Authorization".
                c.AddSecurityDefinition("ApiKey", new OpenApiSecurityScheme
                    {
                        Type = SecuritySchemeType.ApiKey,
                        Name = "Authorization",
                        In = ParameterLocation.Query,
                        Description = "Requires API key in the 'Value' field",
                    });

                // This scheme is keyed by the shared Schemes.Bearer constant, and the global
                // security requirement below refers to it by the same constant.
                c.AddSecurityDefinition(Schemes.Bearer, new OpenApiSecurityScheme
                    {
                        Type = SecuritySchemeType.Http,
                        Scheme = Schemes.Bearer,
                        Description = "Requires a token in the Authorization header"
                    });

                /* We can now define specify that we want to use this scheme when securing our API using OperationFilters or globally. 
                 * I prefer to do this globally because it is the least amount of work to configure (as opposed to configuring operation by operation).
                 */
                c.AddSecurityRequirement(new OpenApiSecurityRequirement
                    {
                        { 
                            new OpenApiSecurityScheme{ Reference = new OpenApiReference{ Type = ReferenceType.SecurityScheme, Id = "Bearer" } },
                            new List<string>()
                        },
                        { 
                            new OpenApiSecurityScheme{ Reference = new OpenApiReference{ Type = ReferenceType.SecurityScheme, Id = "oauth2" } },
                            new List<string>()
                        },
                        { 
                            new OpenApiSecurityScheme{ Reference = new OpenApiReference{ Type = ReferenceType.SecurityScheme, Id = "ApiKey" } },
                            new List<string>()
                        },
                        {
                            new OpenApiSecurityScheme{ Reference = new OpenApiReference{ Type = ReferenceType.SecurityScheme, Id = Schemes.Bearer }},
                            new List<string>()
                        }
                    });

                // The XML file is looked up relative to the application base path under
                // plugins\data. Controller-level summaries are not taken from it.
                string basePath = PlatformServices.Default.Application.ApplicationBasePath;

                string xmlPath = Path.Combine(basePath, @"plugins\data\Nornenia.API.xml");
                c.IncludeXmlComments(xmlPath, includeControllerXmlComments: false);

                #endregion

                #region Filters
                // Operation filters are applied to each operation in the order listed, and
                // document filters run on the generated document.
                c.OperationFilter<ImpersonationOperationFilter>();
                c.OperationFilter<AccessHeaderOperationFilter>();
                c.OperationFilter<AdminApiSecurityFilter>();
                c.DocumentFilter<ControllerDescriptionDocumentFilter>();
                c.DocumentFilter<BasePathDocumentFilter>();
                c.OperationFilter<DataQueryOptionsOperationFilter>();
                #endregion
            });

            services.AddSwaggerGenNewtonsoftSupport(); // explicit opt-in - needs to be placed after AddSwaggerGen()
        }

        public static IApplicationBuilder UseOurSwagger(this IApplicationBuilder app, string basename)
        {
            // Both services are fetched with GetService, which returns null if they are not
            // registered. The version loop and the environment check below use these values
            // directly.
            IApiVersionDescriptionProvider provider = app.ApplicationServices.GetService<IApiVersionDescriptionProvider>();
            IHostingEnvironment env = app.ApplicationServices.GetService<IHostingEnvironment>();

            app.UseSwagger(c =>
            {
                c.PreSerializeFilters.Add((swaggerDoc, httpRequest) =>
                {
                    swaggerDoc.Servers = new List<OpenApiServer> { new OpenApiServer { Url = $"{httpRequest.Scheme}://{httpRequest.Host.Value}" } };
                });
            });

            app.UseSwaggerUI(c =>
            {
                foreach (var description in provider.ApiVersionDescriptions)
                {
                    // basename is placed directly in front of "swagger/", so it needs a trailing
                    // slash; for example, "/core/" gives "/core/swagger/v1/swagger.json". Each
                    // entry is labelled with the group name in upper case, such as "V1".
                    c.SwaggerEndpoint($"{basename}swagger/{description.GroupName}/swagger.json", description.GroupName.ToUpperInvariant());
                }

                // The "All" document is still generated in production, but it is only listed in
                // the UI outside production.
                if (!env.IsProduction())
                {
                    c.SwaggerEndpoint($"{basename}swagger/All/swagger.json", @"All versions");
                }

                // Operations start collapsed, and the UI shows how long each request took. The
                // stylesheet is loaded from a path under basename.
                c.DocExpansion(DocExpansion.None);
                c.DisplayRequestDuration();
                c.InjectStylesheet($"{basename}api/hoods/swagger/swagger.css", "UTF-8");
                c.DocumentTitle = $"Core API Documentation";
            });

            // Returns the same builder so calls can be chained.
            return app;
        }
    }
}
