// Stand-in for API versioning for ASP.NET Core 2.x (not served here): registers the "apiVersion" route
// constraint and the version description provider.
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ApiExplorer;
using Microsoft.AspNetCore.Routing;

namespace Microsoft.Extensions.DependencyInjection
{
    public static class ApiVersioningServiceCollectionExtensions
    {
        public static IServiceCollection AddApiVersioning(this IServiceCollection services)
        {
            services.Configure<RouteOptions>(o => o.ConstraintMap["apiVersion"] = typeof(ApiVersionRouteConstraint));
            services.AddSingleton<IApiVersionDescriptionProvider, ApiVersionDescriptionProvider>();
            return services;
        }
    }

    /// <summary>Matches a route value that is an API version, e.g. "1" or "1.0".</summary>
    internal class ApiVersionRouteConstraint : IRouteConstraint
    {
        public bool Match(HttpContext httpContext, IRouter route, string routeKey, RouteValueDictionary values, RouteDirection routeDirection)
        {
            object value;
            ApiVersion version;
            return values.TryGetValue(routeKey, out value) && ApiVersion.TryParse(value as string, out version);
        }
    }
}
