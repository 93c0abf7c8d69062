// Stand-in for API versioning for ASP.NET Core 2.x (not served here): the versions that the controllers declare,
// for the swagger documents ("v1", …); controllers without a version attribute count as 1.0.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.AspNetCore.Mvc.ApplicationParts;
using Microsoft.AspNetCore.Mvc.Controllers;

namespace Microsoft.AspNetCore.Mvc.ApiExplorer
{
    public class ApiVersionDescription
    {
        public ApiVersionDescription(ApiVersion apiVersion, string groupName, bool isDeprecated)
        {
            ApiVersion = apiVersion;
            GroupName = groupName;
            IsDeprecated = isDeprecated;
        }

        public ApiVersion ApiVersion { get; }
        public string GroupName { get; }
        public bool IsDeprecated { get; }
    }

    public interface IApiVersionDescriptionProvider
    {
        IReadOnlyList<ApiVersionDescription> ApiVersionDescriptions { get; }
    }

    internal class ApiVersionDescriptionProvider : IApiVersionDescriptionProvider
    {
        private readonly ApplicationPartManager partManager;
        private IReadOnlyList<ApiVersionDescription> descriptions;

        public ApiVersionDescriptionProvider(ApplicationPartManager partManager)
        {
            this.partManager = partManager;
        }

        public IReadOnlyList<ApiVersionDescription> ApiVersionDescriptions
        {
            get
            {
                if (descriptions == null)
                {
                    var feature = new ControllerFeature();
                    partManager.PopulateFeature(feature);
                    // Each description here has IsDeprecated false, while the library marks
                    // versions declared as deprecated; the group name drops a zero minor, so 2.0
                    // gives "v2" and 1.5 gives "v1.5".
                    descriptions = feature.Controllers
                        .SelectMany(c => c.GetCustomAttributes<ApiVersionAttribute>(true).Select(a => a.Version).DefaultIfEmpty(new ApiVersion(1, 0)))
                        .Distinct()
                        .OrderBy(v => v)
                        .Select(v => new ApiVersionDescription(v, "v" + v.MajorVersion + (v.MinorVersion == 0 ? "" : "." + v.MinorVersion), false))
                        .ToList();
                }
                return descriptions;
            }
        }
    }
}
